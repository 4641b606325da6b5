/*
 * Serializable holder pairing a camera position with a zoom level, both set at construction.
 */
using UnityEngine;

[System.Serializable]
public class CameraData 
{
    public CameraData (Vector3 p_position, float p_zoom)
    {
        m_position = p_position;
        m_zoom = p_zoom;
    }

    public Vector3 m_position;
    public float m_zoom;
};
