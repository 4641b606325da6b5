/*
 * Moves this object toward a point that circles m_target on the XZ plane, and turns it to face the
 * way it travelled.
 */
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FollowTarget : MonoBehaviour
{	
	private Transform _transform;

	public float m_moveSpeed;
	private float _moveSpeed;

	public float m_rotationSpeed;
	
	public float m_rotationRadius;
	private float _rotation = 0;
	
	public Transform m_target;
	private Vector3 _targetPos;
	private Vector3 _lastPos;

	private Vector3 _dir = Vector3.zero;

	void Awake()
	{
		_transform = transform;
		_moveSpeed = m_moveSpeed;
	}

	// Update is called once per frame
	void Update()
	{
		if (m_target != null)
		{
			// The angle grows by m_rotationSpeed degrees per second; with radius 3 and angle 90
			// the point sits 3 units along +Z from the target.
			_rotation += m_rotationSpeed * Time.deltaTime;
			
			_targetPos = m_target.position;
			_targetPos.x += Mathf.Cos(Mathf.Deg2Rad * _rotation) * m_rotationRadius;
			_targetPos.z += Mathf.Sin(Mathf.Deg2Rad * _rotation) * m_rotationRadius;

			_dir = _targetPos - _transform.position;
			_transform.localPosition +=  Time.deltaTime * (_dir).normalized * _moveSpeed;

			// The speed chosen here applies next frame: farther than 2 units from the orbit point
			// it doubles, so 4 becomes 8.
			if (Vector3.Distance(_transform.position,_targetPos) > 2)
				_moveSpeed = 2 * m_moveSpeed ;
			else
				_moveSpeed = m_moveSpeed;
		}

		// Facing comes from the actual frame-to-frame displacement, so it also works without a
		// target; a zero move keeps the old rotation.
		Vector3 dir = _transform.position - _lastPos;
		if (dir != Vector3.zero)
		{
			_transform.rotation = Quaternion.LookRotation(dir);
		}
		_lastPos = _transform.position;
				
	}

	void OnDrawGizmos()
	{
		if (m_target != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(m_target.transform.position,_targetPos);
		}
	}
}
