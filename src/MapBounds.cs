/*
 * Draws three editor gizmo rectangles from two corner transforms: an inner safe area for base
 * placement, the map border itself, and an outer margin. Each rectangle can be toggled on or off.
 */
using UnityEngine;
/// <summary>
/// Script that holds the bounds of the map.
/// </summary>
public class MapBounds : MonoBehaviour 
{
    /// <summary>
    /// These corners define every rectangle. Mixed corners take x from one corner and z from the
    /// other, with y set to 0.
    /// </summary>
    public Transform m_topLeft;
    public Transform m_bottomRight;
    public Transform m_cameraPos;
    public Transform m_cameraPosOpponent;

    public bool m_showSafeArea = true;
    public bool m_showMapBorder = true;
    public bool m_showOuterMargin = true;

    //Display the area where we can put base 
    void OnDrawGizmos()
    {
        // The safe area is inset 5 on x, 7.5 from the top edge and 10 from the bottom edge.
        // Example: corners (0,0,100) and (50,0,0) give x 5 to 45 and z 10 to 92.5.
        if (m_showSafeArea)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(m_topLeft.position + new Vector3(5, 0, -7.5f), new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z) + new Vector3(-5, 0, -7.5f));
            Gizmos.DrawLine(m_bottomRight.position + new Vector3(-5, 0, 10f), new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z) + new Vector3(-5, 0, -7.5f));
            Gizmos.DrawLine(m_bottomRight.position + new Vector3(-5, 0, 10f), new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z) + new Vector3(5, 0, 10f));
            Gizmos.DrawLine(m_topLeft.position + new Vector3(5, 0, -7.5f), new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z) + new Vector3(5, 0, 10f));
        }

        //Display the map area
        if (m_showMapBorder)
        {
            // The four lines connect the two corners through the two mixed corners, which outlines
            // the map rectangle.
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(m_topLeft.position, new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z));
            Gizmos.DrawLine(m_bottomRight.position, new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z));
            Gizmos.DrawLine(m_bottomRight.position, new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z));
            Gizmos.DrawLine(m_topLeft.position, new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z));
        }

        // The outer margin expands 5 units outward on every side. With corners (0,0,100) and
        // (50,0,0), it spans x -5 to 55 and z -5 to 105.
        if (m_showOuterMargin)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine(m_topLeft.position + new Vector3(-5, 0, 5), new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z) + new Vector3(5, 0, 5));
            Gizmos.DrawLine(m_bottomRight.position + new Vector3(5, 0, -5), new Vector3(m_bottomRight.position.x, 0, m_topLeft.position.z) + new Vector3(5, 0, 5));
            Gizmos.DrawLine(m_bottomRight.position + new Vector3(5, 0, -5), new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z) + new Vector3(-5, 0, -5));
            Gizmos.DrawLine(m_topLeft.position + new Vector3(-5, 0, 5), new Vector3(m_topLeft.position.x, 0, m_bottomRight.position.z) + new Vector3(-5, 0, -5));
        }
    }
}
