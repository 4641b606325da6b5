/*
 * Holds boarding slots for the units of one squad index. It receives NewSquadEvent and
 * AssignUnitEvent notifications during deployment and creates a BoardingPos per unit. Each physics
 * tick it advances their state: coming units walk to the landing point and then board, and units
 * on board land once they leave the squad. Landed or destroyed entries are removed. Slots are
 * copied once from m_positionTable, slot 0 is reserved for the hero, and a battle start resets the
 * index to -1 after the event's delay.
 */
using UnityEngine;
using EVDENIX;
using System.Collections.Generic;

public class UnitHolder : MonoBehaviour
{
	public Transform m_rootPositions;
	public Transform m_rootLanding;
	public AnimationCurve m_curve;
    public SequenceData m_jumpBeginSequence;
    public SequenceData m_jumpEndSequence;

	public TransformDataTable m_positionTable;
	
	private List<TransformData> _positions = new List<TransformData>();

	private Squad _squad;
	/// <summary>
	/// An index of -1 means the holder is not bound, so LinkSquad accepts a squad of any index.
	/// </summary>
	private int _index = -1;
	private List<BoardingPos> _unitLinked = new List<BoardingPos>();
	private bool _init;

    private bool _triggerSoundLanding = false;

    void Awake()
	{
	}

	void Start()
	{	
		NotificationSystem.Subscribe(this, false);
		InitPositions();		
	}
    
    public bool ContainUnit(int p_unitID)
    {
        for(int i = 0 ; i < _unitLinked.Count ; ++i)
        {
            BoardingPos b = _unitLinked[i];
            if(b.m_unit.m_id == p_unitID)
            {
                return true;
            }
        }

        return false;
    }

	private void InitPositions()
	{
		// The guard keeps Start and Init from copying the position table twice.
		if(_init == false)
		{
			_init = true;
			
			for(int i = 0 ; i < m_positionTable.m_TransformDatas.Length ; ++i)
			{
				_positions.Add(m_positionTable.m_TransformDatas[i]);
			}			
		}
	}

	public void Init(int p_index)
	{
		InitPositions();
		_index = p_index;		
	}
	
	private void DisableHolder()
	{
		_index = -1;
	}
	
	public void HandleEvent(NewSquadEvent p_event)
	{
		// Only the active player's squads with this holder's index are linked, and only once
		// DeploymentSystem.Init is set.
		if(DeploymentSystem.Init && p_event.m_squad != null && p_event.m_squad.m_team == TeamPlayer.Active && p_event.m_squad.m_index == _index)
		{
			LinkSquad(p_event.m_squad, false);
		}
	}
	
	public void HandleEvent(AssignUnitEvent p_event)
	{
		if(DeploymentSystem.Init && p_event.m_unit != null && p_event.m_unit.m_group != null && p_event.m_unit.m_group.m_squad != null && p_event.m_unit.m_team == TeamPlayer.Active && p_event.m_unit.m_group.m_squad.m_index == _index)
		{
			AddUnit(p_event.m_unit, false);
		}
	}

	public void LinkSquad(Squad p_squad, bool p_immediately)
	{
		// Calls made while a squad is already linked do nothing, so only the first matching squad
		// and its current units are taken.
		if(_squad == null && p_squad != null)
		{
			if(_index == -1 || _index == p_squad.m_index)
			{
				_squad = p_squad;
				Init(p_squad.m_index);
				
				if(p_squad.m_group != null)
				{
					for(int i = 0 ; i < p_squad.m_group.m_units.Count ; ++i)
					{
						Unit unit = p_squad.m_group.m_units[i];
						AddUnit(unit, p_immediately);
					}
				}
			}
		}
	}

	public void HandleEvent(BattleStartEvent p_event)
	{
        if(Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive || Session.State == UserState.WatchingReplay)
        {
		    Invoke("DisableHolder", p_event.m_delay);
        }
	}


	private void AddUnit(Unit p_unit, bool p_immediately)
	{
		// A unit that is already linked is not added twice.
		BoardingPos boarding = _unitLinked.Find(u => u.m_unit == p_unit);
		if( boarding == null )
		{   
			BoardingState state = BoardingState.Coming;
			// An immediate link starts the unit on board and skips the walk and the boarding step.
			if(p_immediately)
			{
				state = BoardingState.OnBoard;
			}
			
			BoardingPos boardingPos = new BoardingPos(p_unit, state, GetBoardingTransform(p_unit), m_curve, m_rootLanding, m_rootPositions, m_jumpBeginSequence, m_jumpEndSequence);
			_unitLinked.Add(boardingPos);
		}
	}
	
	private TransformData GetBoardingTransform(Unit p_unit)
	{
		if(p_unit.m_unitData.m_isHero)
		{
			return _positions[0];
		}
		
		TransformData tr = null;
		
		// The search looks for the first free slot from index 1 up, because slot 0 is kept for the
		// hero.
		for(int i = 1 ; i < _positions.Count ; ++i)
		{
			BoardingPos b = _unitLinked.Find(b2 => b2.m_boardingTransformData == _positions[i]);
			if(b == null)
			{
				tr = _positions[i];
				break;
			}
		}
		
		if(tr == null)
		{
			// When all slots are taken, the unit id picks a shared slot. With 5 positions and id
			// 9, the result is 1 + 9 % 4 = 2. This needs at least two positions.
			int randomIndex = 1 + p_unit.m_id % (_positions.Count - 1);
			tr = _positions[randomIndex];
		}
		
		return tr;
	}
	
	void FixedUpdate()
	{
        // Pruning before the loop means the switch below never sees landed units or units whose
        // transform is gone.
        _unitLinked.RemoveAll(u => u.m_state == BoardingState.OnLand || u.m_unit == null || u.m_unit.m_transform == null);

		for(int i = 0 ; i < _unitLinked.Count ; ++i)
		{
			BoardingPos b = _unitLinked[i];
			switch(b.m_state)
			{
				case BoardingState.Coming:						
					// A unit that left the group or squad, or whose squad index changed, is marked
					// as landed without boarding.
					if(b.m_unit.m_group == null || b.m_unit.m_group.m_squad == null || b.m_unit.m_group.m_squad.m_index != _index)
					{
						b.SetOnLand();
					}
					else if(Vector3.Distance(m_rootLanding.position, b.m_unit.m_transform.position) <= UnitMove.RangeDestReached)
					{
                        b.SetBoarding();
					}
					else
					{
						b.m_unit.m_move.SetPath(new List<Vector3>{b.m_landingTransform.position});
					}
					break;
					
				case BoardingState.OnBoard:
					// A unit on board that leaves this squad starts its landing jump.
					if(b.m_unit.m_group == null || b.m_unit.m_group.m_squad == null || b.m_unit.m_group.m_squad.m_index != _index)
					{
						b.SetLanding();
					}
					break;
					
				case BoardingState.Boarding:				
					b.UpdateBoarding(Time.deltaTime);
					break;
					
				case BoardingState.Landing:				
					b.UpdateLanding(Time.deltaTime);
					break;					
			}			
		}
	}
}
