/*
 * Moves the object along m_waypoints with a NavMeshAgent that it adds to itself, using the list up
 * from the front. Each time the agent's remaining distance reaches zero, the object warps to the
 * head waypoint, removes it and paths to the next one. While the agent follows a path, it can
 * raise a progress event after every m_notifyProgressDistance of distance travelled. The end event
 * is raised once, whether the path ends because the list runs out, the battle exits or the object
 * is destroyed. Fill m_waypoints before calling Load.
 */
using System.Collections.Generic;
using UnityEngine;
using EVDENIX.Unity;

public class NavMeshPathFollower : MonoBehaviour {

	public float m_speed;
	public List<Vector3> m_waypoints;
	public bool m_destroyAtEnd = false;
	public bool m_agentUpdateRotation = true;

	public object	m_notifySequenceObject;
	public float	m_notifyProgressDistance;
	public string	m_notifyProgress;
	public string	m_notifyAtEnd;

	private float	_notifyProgressDistance;
	private float	_progressDistance;

	private Vector3? _previousPosition;

	private Transform _transform;
	private NavMeshAgent _agent;
	private bool _followingPath;
	/// <summary>
	/// Guards EndPath so the end notification fires at most once across completion, BattleExitEvent
	/// and OnDestroy.
	/// </summary>
	private bool _end;
	    
	/// <summary>
	/// A null or empty waypoint list ends the path at once and raises the end event.
	/// </summary>
	public void Load()
	{
		_notifyProgressDistance = m_notifyProgressDistance;
		_progressDistance = 0;
		
		MoveToNextWaypoint();
	}
	
	private void Awake()
	{
		_transform = transform;

		iTween.Init(this.gameObject);

		// Event subscription
		NotificationSystem.Subscribe(this, false);
	}

	public void HandleEvent(BattleExitEvent p_event)
	{
		EndPath();
	}

	private void Update()
	{
		if (_followingPath && _agent != null)
		{
			// Trace for [A,B]: Load warps to A and paths to B; on arrival B is warped to and
			// removed, and the flag stays set; the next frame the list is empty, so the path
			// completes.
			if (_agent.remainingDistance == 0)
				MoveToNextWaypoint();

			if (_notifyProgressDistance > 0 && !string.IsNullOrEmpty(m_notifyProgress))
				UpdateProgress();
		}
	}

	private void UpdateProgress()
	{
		if (_previousPosition != null)
		{
			_progressDistance += Vector3.Distance (_transform.position, _previousPosition.Value);

			if (_progressDistance > _notifyProgressDistance)
			{
				// Subtracting keeps the overshoot: with a step of 5 and 6.5 accumulated, one event
				// fires and 1.5 carries over.
				_progressDistance -= _notifyProgressDistance;

				if (m_notifySequenceObject != null)
					SequenceSystem.TriggerEvent(m_notifySequenceObject, m_notifyProgress);
				else
					NotificationCenter.Notify(this, m_notifyProgress);
			}
		}

		_previousPosition = _transform.position;
	}
	
	private void CreateAgent()
	{
		if (_agent == null)
		{
			_agent = gameObject.AddComponent<NavMeshAgent>();
			// Speed is read only when the agent is created, so later changes to m_speed don't
			// reach it.
			_agent.speed = m_speed;
			// Zero radius, no avoidance, no repathing and unbounded acceleration make the agent
			// reach full speed at once and follow exactly the computed path.
			_agent.radius = 0;
			_agent.height = 0.1f;
			_agent.acceleration = float.MaxValue;
			_agent.angularSpeed = 360;
			_agent.autoRepath = false;
			_agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			_agent.updateRotation = m_agentUpdateRotation;
		}   
	}

	private void MoveToNextWaypoint()
	{
		if (m_waypoints != null && m_waypoints.Count > 0)
		{
			Vector3 newPos = new Vector3(m_waypoints[0].x, m_waypoints[0].y, m_waypoints[0].z);
			_transform.position = newPos;
			CreateAgent();
			// Starting from the warped waypoint keeps the warp jump out of the progress distance.
			_previousPosition = m_waypoints[0];
			_agent.Warp(newPos);
			m_waypoints.RemoveAt(0);

			if (m_waypoints.Count > 0)
			{
				Vector3 startPos = Map.NavMeshPositionFromMapPosition(_transform.position);
				Vector3 endPos = Map.NavMeshPositionFromMapPosition(m_waypoints[0]);

				NavMeshPath path = new NavMeshPath();
				NavMesh.CalculatePath(startPos, endPos, NavMesh.AllAreas, path);

				// With an invalid path no new path is set, and _followingPath keeps its previous
				// value.
				if(path.status != NavMeshPathStatus.PathInvalid)
				{
					_agent.SetPath(path);
					_followingPath = true;
				}
			}
		}
		else
		{
			_followingPath = false;
			OnCompletePath();
		}
	}
	
	private void OnCompletePath()
	{
		EndPath ();
		if (m_destroyAtEnd)
		{
			foreach (Transform destroy in this.transform.GetComponentsInChildren<Transform>())
				GameObject.Destroy (destroy.gameObject);
			GameObject.Destroy(gameObject, 2f);
		}
	}

	public void OnDestroy()
	{
		EndPath();
	}

	public void EndPath()
	{
		if (!_end)
		{
			_end = true;

			// When m_notifySequenceObject is set it receives the end event, and this component
			// also receives it if the SequenceSystem has an agent for it.
			if (!string.IsNullOrEmpty(m_notifyAtEnd))
			{
				if (m_notifySequenceObject != null)
				{
					SequenceSystem.TriggerEvent(m_notifySequenceObject, m_notifyAtEnd);
				}
				
				// Just in case the event was registered in the script
				if(SequenceSystem.Agent(this) != null) 
				{
					SequenceSystem.TriggerEvent(this, m_notifyAtEnd);
				}
			}
		}
	}
}
