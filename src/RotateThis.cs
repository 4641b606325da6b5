using UnityEngine;

/// <summary>
/// Circles its transform around its parent's centre at m_radius, facing the way it goes.
/// </summary>
public class RotateThis : MonoBehaviour
{
	public float m_radius = 1f;
	public float m_speed = 90f;		// Degrees per second

	private float _angle;

	private void Update()
	{
		_angle += m_speed * Time.deltaTime;
		float rad = _angle * Mathf.Deg2Rad;
		Vector3 direction = new Vector3(Mathf.Cos(rad), 0f, Mathf.Sin(rad));
		transform.localPosition = new Vector3(direction.x * m_radius, transform.localPosition.y, direction.z * m_radius);
		// The tangent of the circle, turned the way the angle grows.
		Vector3 tangent = new Vector3(-direction.z, 0f, direction.x) * Mathf.Sign(m_speed);
		transform.localRotation = Quaternion.LookRotation(tangent);
	}
}
