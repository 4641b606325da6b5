/*
 * Lets the player drag from a pointer press to a point on the navmesh and give the selected
 * squad's group a move order there, showing a cursor and a spline trail along the navmesh path
 * during the drag. Start stores the one instance in a static field, and the static
 * ActiveOrderPosition and ChangeActiveOrder act through it. Input callbacks drive the flow:
 * OnPointerDown records the press point, OnDrag moves the cursor and enables the path, and
 * OnPointerUp gives the order if the drag was long enough, then clears the selection. Each frame,
 * Update recomputes the path from the group's move origin to the cursor and shows or hides the
 * cursor and trail.
 */
using EVDENIX.Unity;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class ActiveOrderSystem : MonoBehaviour, IInputController
{
	//Indicates if the path changes according to the mouse position
	private bool _pathEnabled = true;
	//Active order display objects
	private Animator _feedbackAnimator;
    /// <summary>
    /// Cursor instance created in Start. Its position is the path destination read by UpdatePath,
    /// and the ActiveOrderPosition setter keeps it in step.
    /// </summary>
    private Transform _cursorTransform;
	private ActiveOrderDisplay _cursorActiveOrderDisplay;
	//Trail rendering objects
	private SplineTrailRenderer _trailRenderer;
	private ActiveOrderDisplay _trailActiveOrderDisplay;

	//Points used to move the active order
	private Vector3 _activeOrderPos;
	private Vector3 _originPos;

	/// <summary>
	/// Created once in Start and refilled by NavMesh.CalculatePath every frame.
	/// </summary>
	private NavMeshPath _navPath;
	/// <summary>
	/// Stays empty until the first valid path, which keeps the cursor and trail hidden until then.
	/// </summary>
	private List<Vector3> _path;
	
	/// <summary>
	/// Hero data and timestamp of the last selection sound, used by TriggerSoundSelection to limit
	/// repeats.
	/// </summary>
	private UnitData _lastSelected;
	private double _lastSelection;

	private ActiveOrderType _type;
	private static ActiveOrderSystem _instance;
	
	/// <summary>
	/// A release closer than this to the press point, in world units, gives no order.
	/// </summary>
	private static float _minDistanceToMove = 1f;

	/// <summary>
	/// Returns Vector3.zero when no instance exists, and the setter does nothing then.
	/// </summary>
	public static Vector3 ActiveOrderPosition
	{
		get
		{
			if (_instance != null)
			{
				return _instance._activeOrderPos;
			}

			return Vector3.zero;
		}

		set
		{
			if (_instance != null)
			{
				_instance._activeOrderPos = value;
                if (_instance._cursorTransform != null)
                {
                    _instance._cursorTransform.position = value;
                }
			}
		}
	}

	/// <summary>
	/// Acts only when the type changes, so repeated calls with the same type post no audio events.
	/// ApplyHeroColor reads Squad.Selected, so a squad must be selected when the type changes.
	/// </summary>
	public static void ChangeActiveOrder(ActiveOrderType p_type, float p_chargeMax)
	{
		if (_instance != null && _instance._type != p_type)
		{
			_instance._type = p_type;
			_instance.ChangeDisplay(p_type);
			_instance.ApplyHeroColor();
		}
	}

	/// <summary>
	/// Each of the three feedback sounds gets its start event when the type matches and its stop
	/// event otherwise. Switching between special types stops the previous one, and Normal stops
	/// all three.
	/// </summary>
	private void ChangeDisplay(ActiveOrderType p_type)
	{
		if (p_type == ActiveOrderType.Spike)
		{
			AudioGlobalEmitter.PostEvent("Hero_PretressSpecial_Feedback");
		}
		else
		{
			AudioGlobalEmitter.PostEvent("Hero_PretressSpecial_Feedback_Stop");
		}

		if (p_type == ActiveOrderType.Teleport)
		{
			AudioGlobalEmitter.PostEvent("Hero_MageSpecial_Feedback");
		}
		else
		{
			AudioGlobalEmitter.PostEvent("Hero_MageSpecial_Feedback_Stop");
		}

		if (p_type == ActiveOrderType.Fireball)
		{
			AudioGlobalEmitter.PostEvent("Hero_FireNoviceSpecial_Feedback");
		}
		else
		{
			AudioGlobalEmitter.PostEvent("Hero_FireNoviceSpecial_Feedback_Stop");
		}

		if (_cursorActiveOrderDisplay != null)
		{
			_cursorActiveOrderDisplay.SetType(p_type);
		}

		if (_trailActiveOrderDisplay != null)
		{
			_trailActiveOrderDisplay.SetType(p_type);
		}
	}
		
	/// <summary>
	/// ChangeActiveOrder applies the color only when the type changes, so the explicit
	/// ApplyHeroColor also covers a type that was already Normal.
	/// </summary>
	public void UpdateNormalActiverOrderColor(Notification p_notification = null)
	{
		if (Squad.Selected != null)
		{
			ActiveOrderSystem.ChangeActiveOrder (ActiveOrderType.Normal, 0f);
			ApplyHeroColor();
		}
	}

	/// <summary>
	/// Leaves the colors unchanged when the selected squad has no hero.
	/// </summary>
	private void ApplyHeroColor()
	{
		if (Squad.Selected.m_hero != null)
		{
			_instance.SetColor(Squad.Selected.m_hero.m_arrowLitColor, Squad.Selected.m_hero.m_arrowUnlitColor, Session.Data.m_defaultArrowShadowColor);
		}
	}
	
	public static void ColorActiveOrderDisplay(Color? p_litColor, Color? p_unlitColor, Color? p_shadowColor)
	{
		if (_instance != null)
		{
			_instance.SetColor(p_litColor, p_unlitColor, p_shadowColor);
		}
	}

	private void SetColor(Color? p_litColor, Color? p_unlitColor, Color? p_shadowColor)
	{
		if (_cursorActiveOrderDisplay != null)
		{
			_cursorActiveOrderDisplay.SetColor(p_litColor, p_unlitColor, p_shadowColor);
		}

		if (_trailActiveOrderDisplay != null)
		{
			_trailActiveOrderDisplay.SetColor(p_litColor, p_unlitColor, p_shadowColor);
		}
	}

	/// <summary>
	/// _path must exist before EnablePath(false). Since _pathEnabled starts true, that call passes
	/// its change check, resets the display to Normal and hides the new cursor and trail. With
	/// _path empty, UpdatePathVisibility never reads Squad.Selected.
	/// </summary>
	private void Start()
	{
		_instance = this;

		_navPath = new NavMeshPath();
		_path = new List<Vector3>();

        NotificationSystem.Subscribe(this);

		GameObject cursor = Instantiate(Prefabs.ActiveOrderCursor);
        _cursorTransform = cursor.transform;
		_cursorActiveOrderDisplay = cursor.GetComponent<ActiveOrderDisplay>();

		GameObject trail = Instantiate(Prefabs.ActiveOrderTrail);
		_trailRenderer = trail.GetComponent<SplineTrailRenderer>();
		_trailActiveOrderDisplay = trail.GetComponent<ActiveOrderDisplay>();

		EnablePath(false);

		// Registers for pointer callbacks from the input system at high priority.
		InputSystem.AddController(this, InputPriority.High);

        SequenceSystem.PlaySequence(Session.Data.m_activeOrder, null, this, transform);
    }

    public void HandleEvent(SquadSelectionEvent p_event)
    {
        UpdateNormalActiverOrderColor();
    }

	/// <summary>
	/// The explicit stop events are followed by ChangeDisplay(Normal), which posts them again and
	/// resets both displays.
	/// </summary>
	private void OnDestroy()
	{
		AudioGlobalEmitter.PostEvent("Hero_FireNoviceSpecial_Feedback_Stop");
		AudioGlobalEmitter.PostEvent("Hero_PretressSpecial_Feedback_Stop");
		AudioGlobalEmitter.PostEvent("Hero_MageSpecial_Feedback_Stop");
		ChangeDisplay(ActiveOrderType.Normal);

		SequenceSystem.Remove(this);
		InputSystem.RemoveController(this);
	}

	private void Update()
	{
		// Runs only while a squad with a group is selected, so the path and visibility stay as
		// last set otherwise.
		if (_trailRenderer != null && Squad.Selected != null && Squad.Selected.m_group != null)
		{
			UpdatePath();
			UpdatePathVisibility();
		}
	}

	private void UpdatePath()
	{
		GroupMove groupMove = Squad.Selected.m_group.m_move;
		
		if (groupMove != null)
		{
			NavMesh.CalculatePath(groupMove.MoveOrigin, _cursorTransform.position, NavMesh.AllAreas, _navPath);
			
			// An invalid or empty result leaves _path and the trail as they were.
			if (_navPath.status != NavMeshPathStatus.PathInvalid && _navPath.corners.Length > 0)
			{
				// Rewrites _path from the corners. The last two resulting points give the cursor
				// heading below.
				EVDENIX.Unity.Utils.NormalizePath(_navPath.corners, ref _path, 50, 2f);
				
				if (_path.Count > 1)
				{
					// Keeps only the yaw of the last segment so the cursor stays flat. For
					// example, a last segment pointing along +X gives a yaw of 90 degrees.
					Vector3 no = Quaternion.LookRotation(_path[_path.Count - 1] - _path[_path.Count - 2]).eulerAngles;
					no.x = 0f;
					no.z = 0f;
					_cursorTransform.rotation = Quaternion.Euler(no);
					
					_path.Add(_path[_path.Count - 1]);
					_trailRenderer.SetPath(_path);
				}
			}
		}
	}

	private void UpdatePathVisibility()
	{
		// Visible only when a path exists, a drag has enabled the path, and the group still has
		// units.
		bool isTrailActive = _path.Count > 0 && _pathEnabled && Squad.Selected.m_group.m_units.Count > 0;

		if (_trailRenderer != null)
		{
			_trailRenderer.gameObject.SetActive(isTrailActive);
		}

		if (_cursorTransform != null)
		{
			_cursorTransform.gameObject.SetActive(isTrailActive);
		}
	}

	/// <summary>
	/// Does nothing when the state is unchanged. Disabling also resets the display to Normal.
	/// </summary>
	private void EnablePath(bool p_enable)
	{
		if (_pathEnabled != p_enable)
		{
			if (!p_enable)
			{
				ChangeDisplay(ActiveOrderType.Normal);
			}

			_pathEnabled = p_enable;
			UpdatePathVisibility();
		}
	}

	/// <summary>
	/// Records the press point on the navmesh as both the drag origin and the cursor position.
	/// </summary>
	public void OnPointerDown(bool p_alreadyClaimed)
	{
		if (Camera.main != null)
		{
			_originPos = Map.NavMeshPositionFromInput(Input.mousePosition);
			ActiveOrderPosition = _originPos;
		}
	}

	public void OnPointerUp(bool p_alreadyClaimed)
	{
		if (Squad.Selected != null && Squad.Selected.m_group != null)
		{
			TriggerSoundSelection();

			Group group = Squad.Selected.m_group;

			InputSystem.Claim();

			// p_alreadyClaimed means another controller took the input. For example, a press at
			// (0,0,0) and a release at (0.5,0,0.5) are about 0.71 apart, so no order is given, but
			// CancelOrder still clears the selection.
			if (!p_alreadyClaimed && Vector3.Distance(ActiveOrderPosition, _originPos) > _minDistanceToMove)
			{
                _cursorTransform.position = ActiveOrderPosition;

				// Hero-team squads save the new deploy position and mark the autosave dirty even
				// if no living unit follows the order.
				if (Squad.Selected.m_team == TeamPlayer.Hero)
				{
					Squad.Selected.SetDeployPosition(ActiveOrderPosition, false, true);
					AutoSaveSystem.Dirty = true;
				}
				
				// The order is given only if the group has units and not all of them are dead.
				if (group.m_units.Count > 0 && !group.AllUnitsHasFlag(UnitFlag.Dead))
				{
					DisplayFeedbackActiveOrder();
					
					Squad.Selected.m_group.SetActiveOrder(ActiveOrderPosition);
					NotificationSystem.Publish(new ActiveOrderEvent());
					
					// The order is still set when the group cannot follow it, but the melee lock
					// and a negative sound are shown instead of validation.
					if (!group.CanFollowActiveOrder)
					{
						group.m_selection.DisplayMeleeLock();
						AudioGlobalEmitter.PostEvent("UI_Negative");
					}
					else
					{
						AudioGlobalEmitter.PostEvent("UI_Validation");
						
						if (Squad.Selected.UnitType != null && Squad.Selected.UnitType.m_isMounted)
						{
							AudioGlobalEmitter.PostEvent("Troop_KnightValidation");
						}
					}
				}
			}

			// Runs after every release with a selected group, whether or not an order was given.
			CancelOrder();
		}
	}

	public void OnDrag(bool p_alreadyClaimed, Vector3 p_clickOriginPosition)
	{
		if (Squad.Selected != null && Squad.Selected.m_group != null)
		{
			if (Camera.main != null)
			{
				InputSystem.Claim();
				
				// A second touch cancels the drag. This clears the selection, so later drag and
				// release events do nothing until a squad is selected again.
				if (Input.touchCount > 1)
				{
					CancelOrder();
				}
				else
				{
				    ActiveOrderPosition = Map.NavMeshPositionFromInput(Input.mousePosition);
					EnablePath(true);
					Squad.Selected.m_group.m_selection.DisplayAIRange(true, ActiveOrderPosition);
				}
			}
		}
	}

	/// <summary>
	/// The feedback object is created on the first order and reused afterwards, moved to the target
	/// and retriggered each time.
	/// </summary>
	private void DisplayFeedbackActiveOrder()
	{
		if (_feedbackAnimator == null)
		{
			GameObject feedback = Instantiate(Prefabs.ActiveOrderFeedback);
			_feedbackAnimator = feedback.GetComponent<Animator>();
		}

		_feedbackAnimator.transform.position = ActiveOrderPosition;
		_feedbackAnimator.SetTrigger("Display");
	}

	/// <summary>
	/// Reads the group before clearing Squad.Selected, so callers must ensure a squad with a group
	/// is selected.
	/// </summary>
	private void CancelOrder()
	{
		GroupSelection groupSelection = Squad.Selected.m_group.m_selection;
		
		groupSelection.DisplayAIRange(false, ActiveOrderPosition);
		Squad.Selected = null;

		EnablePath(false);
	}

	/// <summary>
	/// Plays only while playing active or editing passive. A hero's sound plays if at least 2
	/// seconds have passed or the hero differs from the last one. For example, the same hero
	/// reselected after 1.5 s stays silent, while another hero plays at once. Groups without a hero
	/// sound get the generic selection sound.
	/// </summary>
	private void TriggerSoundSelection()
	{
		if (Session.State == UserState.PlayingActive || Session.State == UserState.EditingPassive)
		{
			Unit hero = Squad.Selected.m_group.m_units.Find(u => u.m_unitData.m_isHero);
			if (hero != null && !string.IsNullOrEmpty(hero.m_unitData.m_soundSelection))
			{
				if (EVDENIX.Unity.Utils.TimestampDouble() - _lastSelection >= 2d || _lastSelected != hero.m_unitData)
				{
					AudioGlobalEmitter.PostEvent(hero.m_unitData.m_soundSelection);
					_lastSelected = hero.m_unitData;
					_lastSelection = EVDENIX.Unity.Utils.TimestampDouble();
				}
			}
			else
			{
				AudioGlobalEmitter.PostEvent("UI_Selection");
			}
		}
	}
}
