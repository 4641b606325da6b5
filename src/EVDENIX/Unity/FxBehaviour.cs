/*
 * Moves a visual effect from a source toward a list of destinations and reports each arrival to
 * its sequence. Init turns the source and each destination into positions, configures a lightning
 * or tube renderer in those modes, and starts the Move coroutine that advances the curve progress.
 * A destination can be a Vector3, or the transform of a sequence agent or GameObject, narrowed to
 * a named slot when one exists. FixedUpdate then either waits for the lightning or tube to report
 * completion, or moves the object itself: along a bent curve toward the current destination, or in
 * a straight line when moving through. Each arrival notifies the step and pops the front
 * destination, and once none remain the object's despawn is scheduled.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using EVDENIX.Unity;

namespace EVDENIX.Unity
{
	public class FxBehaviour : MonoBehaviour
	{
		FxStep m_fxData;
		Sequence m_sequence;
		private object _source;
		private Vector3 _sourcePos;
		private List<object> _destinations;
		/// <summary>
		/// _destinationsSlot and _destinationsPos are filled in step, and index 0 is the current
		/// target; a null slot means a fixed position.
		/// </summary>
		private List<Transform> _destinationsSlot = new List<Transform>();
		private List<Vector3> _destinationsPos = new List<Vector3>();
                
		/// <summary>
		/// Distance under which the object counts as having arrived, whatever the close range.
		/// </summary>
		static public readonly float        MINMOVE = 0.01f;

		private float                       _maxY;
		private Vector3 _lastPos;
		private float 						_distanceTravel;
		private FxParentMode 				_parentMode;
		private FxLightning					_lightning;
		private FxTube						_tube;
		/// <summary>
		/// Set once despawn has been scheduled, so Clean schedules it only once per Init.
		/// </summary>
		private bool						_cleaned;
		private Transform					_transform;
		private float						_distance;
		/// <summary>
		/// Goes from 0 to 1 along the current leg; Move advances it and SampleParabola turns it
		/// into a position.
		/// </summary>
		private float						_curveCurrentProgress;
		private float						_speed;
		private bool						_isRelativeToDistance;
		private float						_bendHeight;
		private float						_maxBendHeight;
		private float						_bendAngle;
		private Vector3						_moveVector;
		private Coroutine					_moveRoutine;

		public void OnDestroy()
		{
			StopAllCoroutines();
			PoolSystem.Remove(gameObject);
		}
		public void Init(FxStep p_fxData, Sequence p_sequence, object p_source, List<object> p_destinations, FxParentMode p_parentMode)
		{
			// All per-use state is reset here because the same component can be initialised again;
			// the two lists are cleared rather than recreated.
			_cleaned = false;
			_transform = transform;
			m_fxData = p_fxData;
			m_sequence = p_sequence;
			_destinations = p_destinations;
			_source = p_source;
			_parentMode = p_parentMode;

			_speed = m_fxData.m_speed;
			_isRelativeToDistance = m_fxData.m_isRelativeToDistance;
			_bendHeight = m_fxData.m_bendHeight;
			_maxBendHeight = m_fxData.m_maxBendHeight;
			_bendAngle = m_fxData.m_bendAngle;
			_lastPos = _transform.position;
			_destinationsSlot.Clear();
			_destinationsPos.Clear();

			// A source that resolves to no transform leaves _sourcePos at its previous value,
			// which is zero on first use.
			if (p_source != null)
			{
				if (p_source.GetType() == typeof(Vector3))
				{
					_sourcePos =(Vector3) p_source;
				}
				else
				{
					Transform t = null;

					SequenceAgent agent = SequenceSystem.Agent(_source);
					if (agent != null && agent.m_transform != null)
					{
						t = agent.m_transform;
					}
					else if (_source.GetType() == typeof(GameObject))
					{
						t = ((GameObject)_source).transform;
					}
					if (t != null)
					{
						// Falls back to the transform's own position when no slot named
						// m_slotOrigin is found.
						Transform slot = FxSlot.FindSlot(t.gameObject, m_fxData.m_slotOrigin);
						if (slot != null)
						{
							_sourcePos = slot.position;
						}
						else
						{
							_sourcePos = t.position;
						}
					}
				}
			}

			if (p_destinations != null)
			{
				// Destinations that resolve to no transform add nothing to the slot and position
				// lists. Vector3 destinations add a position and an empty slot.
				for (int i = 0; i < p_destinations.Count; i++)
				{
					object dest = p_destinations[i];
					if (dest != null)
					{
						if (dest.GetType() == typeof(Vector3))
						{
							_destinationsSlot.Add(null);
							_destinationsPos.Add((Vector3)dest);
						}
						else
						{
							Transform t = null;

							SequenceAgent agent = SequenceSystem.Agent(dest);
							if (agent != null && agent.m_transform != null)
							{
								t = agent.m_transform;
							}
							else if (dest.GetType() == typeof(GameObject))
							{
								t = ((GameObject)dest).transform;
							}
							if (t != null)
							{
								Transform slot = FxSlot.FindSlot(t.gameObject, m_fxData.m_slotDestination);
								if (slot != null)
								{
									_destinationsSlot.Add(slot);
									_destinationsPos.Add(slot.position);
								}
								else
								{
									_destinationsSlot.Add(t);
									_destinationsPos.Add(t.position);
								}
							}
						}
					}
				}
			}
			
			// With no resolved destination, Move never starts and nothing moves; unless the effect
			// moves through, FixedUpdate's Clean schedules despawn.
			if (_destinationsPos.Count > 0)
			{
				if (_parentMode == FxParentMode.Thunder)
				{
					_lightning = transform.GetComponent<FxLightning>();
					if (_lightning != null)
					{
						_lightning.Src = _sourcePos;
						_lightning.Dst = _destinationsPos[0];
						_lightning.Init();
					}
					
				}
				if (_parentMode == FxParentMode.Tube)
				{
					_tube = transform.GetComponent<FxTube>();
					if (_tube != null)
					{
						_tube.Src = _sourcePos;
						_tube.Dst = _destinationsPos[0];
						_tube.Init();
					}					
				}

				_distance = (_sourcePos - _destinationsPos[0]).magnitude;
				// The bend scales with distance but never by less than m_maxBendHeight. Example:
				// bend 0.2, distance 5, max 3 gives 0.2 * 5 = 1.0, while distance 1 gives 0.2 * 3
				// = 0.6.
				if (_isRelativeToDistance)
					_bendHeight *= Mathf.Max(_distance, _maxBendHeight);
				// The initial direction is kept for move-through mode; in the other modes
				// FixedUpdate re-aims every step.
				_moveVector = (_destinationsPos[0] - _sourcePos).normalized;
				
				_moveRoutine = StartCoroutine(Move());
			}

			// Move-through effects always count as having a destination, so Clean never schedules
			// them; their despawn is scheduled here, up front.
			if (m_fxData.m_moveThrough)
			{
				var ad = GetComponent<FXAutoDestroy>();
				if(ad != null)
				{
					ad.ScheduleDestroy(m_fxData.m_delayDestroy);
				}
			}
		}
		private void DestinationReached()
		{
			// Only the front destination is reported as the hit object, inside a one-item list
			// under kHittenObject.
			object target = _destinations[0];
			var tempDestionations = new List<object>(){target};
			m_fxData.Finish(m_sequence, NotificationParameter.Set(new object[] {
					SequenceSystem.kHittenObject, tempDestionations
				}));
			if (m_fxData.m_changeParentOnReach && _destinationsSlot.Count > 0 && _destinationsSlot[0] != null)
			{
				// Keeps the world position, so the effect stays where it is and then follows the
				// destination slot.
				_transform.SetParent(_destinationsSlot[0], true);
			}

			// _destinations is the list given to Init, not a copy, so removing its front entry
			// also changes the caller's list.
			if (_destinationsPos.Count > 0)
				_destinationsPos.RemoveAt(0);
			if (_destinationsSlot.Count > 0)
				_destinationsSlot.RemoveAt(0);
			if (_destinations.Count > 0)
				_destinations.RemoveAt(0);		
		}

		private void Clean()
		{
			if (!_cleaned)
			{
				if (!HasDestination)
				{
					_cleaned = true;

					var ad = GetComponent<FXAutoDestroy>();
					if (ad != null)
					{
						ad.ScheduleDestroy(m_fxData.m_delayDestroy);
					}
				}
			}
		}

		private bool HasDestination
		{
			get
			{
				// A move-through effect always has a destination; otherwise a non-null front slot
				// or any stored position counts.
				bool hasDest = m_fxData.m_moveThrough ||
				               (_destinationsSlot != null && _destinationsSlot.Count > 0 && _destinationsSlot[0] != null) ||
				               (_destinationsPos != null && _destinationsPos.Count > 0);
				return hasDest;
			}
		}

		private void FixedUpdate()
		{
			if (m_fxData != null)
			{
				Vector3 destination = Vector3.zero;
				// A live slot position is preferred over the stored one, so a moving target is
				// tracked; with neither, the destination stays at zero.
				if (_destinationsSlot != null && _destinationsSlot.Count > 0 && _destinationsSlot[0] != null)
				{
					destination = _destinationsSlot[0].position;
				}
				else if (_destinationsPos != null && _destinationsPos.Count > 0)
				{
					destination = _destinationsPos[0];
				}

				if (HasDestination)
				{
					// In thunder and tube modes the renderer's own progress decides arrival, and
					// this object's transform is not moved.
					if (_parentMode == FxParentMode.Thunder)
					{
						if (_lightning != null)
						{
							_lightning.Src = _sourcePos;
							_lightning.Dst = destination;
							if (_lightning.CurvecurrentProgress >= 1f)
							{
								StartCoroutine(_lightning.FadeTo(0f, _lightning.m_fadingTime));
								DestinationReached();
							}
						}
					}
					else if (_parentMode == FxParentMode.Tube)
					{
						if (_tube != null)
						{
							_tube.Src = _sourcePos;
							_tube.Dst = destination;
							if (_tube.CurvecurrentProgress >= 1f)
							{
								StartCoroutine(_tube.FadeTo(0f, _tube.m_fadingTime));
								DestinationReached();
							}
						}
					}
					else
					{
						if (!m_fxData.m_moveThrough)
							_moveVector = destination - _transform.position;
						
						// distanceThisTime equals speed times the fixed step. Example: speed 10
						// and a step of 0.02 give 0.2, so with m_closeRange 0.5 the object arrives
						// once it is within 0.7.
						var moveThisTime = _moveVector.normalized * _speed * Time.fixedDeltaTime;
						float distanceThisTime = Vector3.Distance(_transform.position, _transform.position + moveThisTime);//cas ou on joue avec le parent
						float distanceToDest = Vector3.Distance(_transform.position, destination);
						
						if (!m_fxData.m_moveThrough)
						{
							if (distanceToDest < MINMOVE || distanceThisTime >= distanceToDest - m_fxData.m_closeRange)
							{
								_transform.position = destination;
								DestinationReached();
								// When more destinations remain, the next leg starts from the
								// point just reached: _distance is recomputed and Move restarts,
								// so progress begins again at 0.
								if (_destinationsPos.Count > 0)
								{
									_sourcePos = destination;
									_distance = (_sourcePos - _destinationsPos[0]).magnitude;
									if (_moveRoutine != null)
										StopCoroutine(_moveRoutine);
									_moveRoutine = StartCoroutine(Move());
								}
								// Returning here skips the curve sampling and rotation for this
								// step.
								Clean();
								return;
							}
						}
						if (m_fxData.m_moveThrough)
						{
							_transform.position += moveThisTime;
						}
						else
						{	
							// Off move-through, the position comes from curve progress rather than
							// speed; the straight-line step above only decides arrival.
							_transform.position = SampleParabola(_sourcePos, destination, _bendHeight, _bendAngle, _curveCurrentProgress);
						}
						//rotation 
						Vector3 fwd = _transform.position - _lastPos;
						// The object faces its movement since the last step; with no movement it
						// keeps its rotation.
						if (fwd != Vector3.zero)
						{
							_transform.rotation = Quaternion.LookRotation(fwd);
						}						
						_lastPos = _transform.position;
						
					}
				}
				Clean();
			}
		}

		public IEnumerator Move()
		{
			// Example: distance 5 at speed 10 gives 0.5 s per leg. A zero distance gives a zero
			// duration, so the first step makes progress infinite, and it is then clamped to 1.
			float duration = _distance / _speed;
			_curveCurrentProgress = 0f;
			while (_curveCurrentProgress < 1f)
			{
				// Progress grows once per rendered frame by Time.deltaTime, while FixedUpdate
				// samples it at the physics rate.
				yield return new WaitForEndOfFrame();

				_curveCurrentProgress += Time.deltaTime / duration;
			}
			_curveCurrentProgress = 1f;
		}

		public Vector3 RotateAround(Vector3 point, Vector3 pivot, Vector3 axis, float angle)
		{
			// Quaternion.AngleAxis takes degrees, so angle is in degrees about an axis through
			// pivot.
			var rot = Quaternion.AngleAxis(angle, axis);
			var p = point;
			p -= pivot;
			p = rot * p;
			var res = pivot + p;
			return res;
		}

		public Vector3 SampleParabola(Vector3 start, Vector3 end, float height, float angle, float t)
		{
			// Maps t from 0..1 to -1..1, so the offset factor -p² + 1 is 0 at both ends and 1 in
			// the middle. Example: t 0.25 gives p -0.5 and 0.75 times the height.
			float parabolicT = t * 2 - 1;
			if (Mathf.Abs(start.y - end.y) < 0.1f)
			{ //start and end are roughly level, pretend they are - simpler solution with less steps
				Vector3 travel = end - start;
				Vector3 result = start + t * travel;
				Vector3 res = result;
				res.y += (-parabolicT * parabolicT + 1) * height;
				if (angle != 0f)
					res = RotateAround(res, result,travel, angle);
				return res;
			}
			else
			{//start and end are not level, gets more complicated
				Vector3 travelDirection = end - start;
				Vector3 levelDirection = end - new Vector3(start.x, end.y, start.z);
				// up lies in the vertical plane of the travel, at right angles to it. Example:
				// travel (1,1,0) gives up (1,-1,0), which the flip turns into (-1,1,0); without
				// the flip a rising path would bend downward. A purely vertical travel gives a
				// zero up vector, so there is no bend.
				Vector3 right = Vector3.Cross(travelDirection, levelDirection); 
				Vector3 up = Vector3.Cross(right, travelDirection); 
				if (end.y > start.y) up = -up;
				Vector3 result = start + t * travelDirection; 
				Vector3 res = result;
				res += (-parabolicT * parabolicT + 1) * height * up.normalized;
				if (angle != 0f)
					res = RotateAround(res, result, travelDirection, angle);
				return res;
			}
		}
	}
}
