/*
 * Pairs a map name with the armies planned for it, starting empty.
 */
using System.Collections.Generic;

public class Battleplan
{
    public string m_mapName;
    public List<Army> m_plans;

    #region Constructor
    public Battleplan(string p_mapName)
    {
        m_mapName = p_mapName;
        m_plans = new List<Army>();
    }
    #endregion
}
