/*
 * Carries a finished harvest: its origin position, the amount harvested, the mine and an optional
 * map name.
 */
using UnityEngine;

public class MineHarvestEvent
{
    public MineHarvestEvent(UnityEngine.Vector3 p_origin, int p_harvestQuantity, Mine p_mine, string p_mapName = null)
    {
        m_mine = p_mine;
        m_mapName = p_mapName;
        m_origin = p_origin;
        m_harvestQuantity = p_harvestQuantity;
    }

    public Vector3 m_origin;
    public int m_harvestQuantity;
    public Mine m_mine;
    public string m_mapName;
}
