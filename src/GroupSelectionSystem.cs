/*
 * Lets the player pick up a squad by pressing on one of its units. On press it raycasts the unit
 * layer, picks the hit group with the lowest click priority, marks its squad as Squad.Selected and
 * claims the input. On release, a short press without dragging opens squad editing while in an
 * editing state, and the selection is always dropped. The static switches reach the single
 * instance set in Awake, so that instance must exist when they are called.
 */
using UnityEngine;
using EVDENIX;
using UnityEngine.EventSystems;

public class GroupSelectionSystem : MonoBehaviour, IInputController
{
	//----------------------------------------------------------------------------------------
	//
	//	STATIC
	//
	//----------------------------------------------------------------------------------------
	static GroupSelectionSystem _instance = null;
	static Group _selected = null;
	//----------------------------------------------------------------------------------------
	//
	//	MEMBERS
	//
	//---------------------------------------------------------------------------------------
	bool m_enabled = false;

	bool _drag = false;
	/// <summary>
	/// _timeClick is when the last selection happened. _clickIndex counts selections and becomes
	/// the picked group's click priority.
	/// </summary>
	float _timeClick = 0;
	int _clickIndex = 0;

	Vector2 _lastMousePos;
	/// <summary>
	/// Offset from the pointer to the squad in map space, kept from press to release and reset to
	/// zero on release.
	/// </summary>
	Vector3 _offset = Vector3.zero;

	/// <summary>
	/// While selection is disabled, a squad whose index matches this value can still be picked; the
	/// field starts at -1.
	/// </summary>
	int _enabledOnlySquadIndex = -1;

	//----------------------------------------------------------------------------------------
	//
	//	ACCESSORS
	//
	//----------------------------------------------------------------------------------------
	bool CanEditSquad { get { return Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive; } } 
	//----------------------------------------------------------------------------------------
	//
	//	MONOBEHAVIOUR
	//
	//----------------------------------------------------------------------------------------
	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		m_enabled = true;
		InputSystem.AddController(this, InputPriority.Normal);
	}

	void OnDestroy()
	{
		InputSystem.RemoveController(this);
	}

	//----------------------------------------------------------------------------------------
	//
	//	METHODS
	//
	//----------------------------------------------------------------------------------------
	public static void EnableOnlyForSquad(int p_squadIndex)
	{
		_instance._enabledOnlySquadIndex = p_squadIndex;
	}

	public static void Enable(bool p_enable)
	{
		_instance.m_enabled = p_enable;
	}

	public void OnPointerDown(bool p_alreadyClaimed)
	{
		if (Camera.main != null)
		{
			Vector3 mousePos = Map.MapPositionFromInput(Input.mousePosition);
			mousePos = new Vector3(mousePos.x, 0, mousePos.z);
			// Adds the offset still held from an earlier press, which is zero after a normal
			// release.
			mousePos += _offset;

			_selected = null;
			_drag = false;

			_lastMousePos = Input.mousePosition;

			if (!p_alreadyClaimed)
			{
				SelectGroup(mousePos);

				if (_selected != null)
				{
					_timeClick = Time.realtimeSinceStartup;
					Squad.Selected = _selected.m_squad;
					Squad.Selected.m_group.m_selection.DisplayAIRange(true, Squad.Selected.m_group.m_move.Centroid);

					// Stores how far the squad sits from the pointer, flattened onto the ground
					// plane.
					_offset = Squad.Selected.Position - mousePos;
					_offset = new Vector3(_offset.x, 0, _offset.z);

					InputSystem.Claim();
				}
			}
		}
	}

	public void OnDrag(bool p_alreadyClaimed, Vector3 p_clickOriginPosition)
	{
		// The pointer's distance from where it was pressed.
		if (Vector2.Distance(Input.mousePosition, _lastMousePos) > 5)
		{
			// A move of more than 5 pixels counts as a drag, which stops the release from opening
			// the editor.
			_drag = true;
		} 
	}

	public void OnPointerUp(bool p_alreadyClaimed)
	{
		// A tap is a release with no drag that comes within ElementInteraction.ThresholdTimeClick
		// of the selection.
		if (!_drag && Time.realtimeSinceStartup - _timeClick < ElementInteraction.ThresholdTimeClick)
		{
			if (_selected != null && _selected.m_squad != null && CanEditSquad)
			{
				InputSystem.Claim();
				EditSquadSystem.EditSquad(_selected.m_squad);
			}
		}

		Squad.Selected = null;
		_offset = Vector3.zero;
	}

	void SelectGroup(Vector3 p_pos)
	{
		for (int i = 0; i < Group.m_allGroups.Count; i++)
		{
			Group group = Group.m_allGroups[i];
			if (group.m_team == Session.UserCurrent.Team)
			{
				for (int j = 0; j < group.m_units.Count; j++)
				{
					Unit unit = group.m_units[j];
					// The selectable areas of the user's team units are refreshed before the
					// raycast, so the hit test matches their current state.
					unit.m_selection.UpdateSelectableArea();
				}
			}
		}

		int clickPriority = int.MaxValue;
		Group minGroup = null;

		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit[] hits = Physics.RaycastAll(ray, 500f, 1 << LayerMask.NameToLayer("Unit"));

		foreach (RaycastHit hit in hits)
		{
			UnitMove unit = hit.transform.GetComponentInParent<UnitMove>();
			// Among the selectable groups hit, the one with the lowest m_clickPriority wins.
			if (unit != null && unit.m_unit != null && unit.m_unit.m_group != null && unit.m_unit.m_group.CanBeSelected && unit.m_unit.m_group.m_clickPriority < clickPriority)
			{
				minGroup = unit.m_unit.m_group;
				clickPriority = minGroup.m_clickPriority;
			}
		}

		if (m_enabled || (minGroup != null && minGroup.m_squad != null && minGroup.m_squad.m_index == _enabledOnlySquadIndex))
		{
			_selected = minGroup;
			if (_selected != null)
			{
				_clickIndex++;
				// The picked group gets the newest, largest priority, so the next press on
				// overlapping groups picks another one; repeated presses cycle through the stack.
				_selected.m_clickPriority = _clickIndex;
			}
		}
		else
		{
			_selected = null;
		}
	}
}
