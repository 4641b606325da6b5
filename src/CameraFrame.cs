/*
 * Draws an editor gizmo outlining the area a camera frame covers: a rectangle on the horizontal
 * plane, sized from m_zoomOverride and the main camera's aspect, around a point offset from this
 * transform. It is drawn only while a main camera exists and m_displayGizmos is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraFrame : MonoBehaviour
{
	public string m_id;

	public float m_zoomOverride;

	public bool m_displayGizmos = true;

	public bool m_displayFocus = true;

	public Color m_frameColor = Color.red;

	private Vector3 _CameraPosOffset = new Vector3(0f, 20f, -20f);

	private void OnDrawGizmos()
	{
		if (Camera.main != null)
		{
			// Subtracting the offset gives (x, y - 20, z + 20) relative to the transform.
			Vector3 center = base.transform.position - _CameraPosOffset;
			// The corners sit zoom × aspect to each side and zoom × 1.42 forward and back; e.g.
			// zoom 10 and aspect 1.5 give a 30 by 28.4 rectangle.
			Vector3 p = center + new Vector3(-m_zoomOverride * Camera.main.aspect, 0f, m_zoomOverride * 1.42f);
			Vector3 p2 = center + new Vector3(m_zoomOverride * Camera.main.aspect, 0f, m_zoomOverride * 1.42f);
			Vector3 p3 = center + new Vector3(m_zoomOverride * Camera.main.aspect, 0f, 0f - m_zoomOverride * 1.42f);
			Vector3 p4 = center + new Vector3(0f - m_zoomOverride * Camera.main.aspect, 0f, 0f - m_zoomOverride * 1.42f);
			if (m_displayGizmos)
			{
				Gizmos.color = m_frameColor;
				if (m_displayFocus)
				{
					Gizmos.DrawSphere(center, 2f);
				}
				Gizmos.DrawLine(p, p2);
				Gizmos.DrawLine(p2, p3);
				Gizmos.DrawLine(p3, p4);
				Gizmos.DrawLine(p4, p);
			}
		}
	}
}
