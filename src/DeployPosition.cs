/*
 * Stores a deploy position; setting it marks the auto-save system dirty.
 */
using UnityEngine;
using EVDENIX.Unity;

public class DeployPosition
{
    public Vector3 m_position = new Vector3();

    public void SetDeployPosition(Vector3 p_position)
    {
        this.m_position = p_position;

        AutoSaveSystem.Dirty = true;
    }
}
