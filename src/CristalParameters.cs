using UnityEngine;

/// <summary>
/// Parameters reffering to one different cristal of the cristal generator.
/// One cristal has either multiple values (range) or static value for each type of parameters.
/// </summary>
public class CristalParameters : MonoBehaviour
{
	/// <summary>
	/// Filled in Start from this component's own transform and read by the generator as the spawn
	/// origin.
	/// </summary>
	[HideInInspector]
	public Transform m_transform;
	// Displacement min and max offset.
	public Vector3 m_positionOffsetMin;
	public Vector3 m_positionOffsetMax;
	// Scale min and max offset.
	public float m_scaleOffsetMin;
	public float m_scaleOffsetMax;
	// Rotation min and max offset.
	public float m_rotationOffsetMin;
	public float m_rotationOffsetMax;
	// Delay before creating new cristal
	public float m_delay;
	/// <summary>
	/// Time accumulated since the last spawn; the generator resets it to zero after each crystal.
	/// </summary>
	public float m_currentTime;

		// Customize the time of remove (default is 1.25sec)
	public float m_delayBeforeRemove = 1.25f;

	// Use this for initialization
	void Start() 
	{
		m_transform = transform;
	}
}
