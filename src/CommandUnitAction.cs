/*
 * Carries one unit's attack request through the command system as a three-entry dictionary of unit
 * id, sequence id and target id. UnitAI.RegisterActionSequence creates it, and Execute resolves
 * the ids back to live units and hands the matching sequence to UnitAI.LaunchActionSequence.
 */
using UnityEngine;
using System.Collections.Generic;

public class CommandUnitAction : ICommand
{

	static private readonly string kUnitId = "id";
	static private readonly string kSequenceId = "s";
	static private readonly string kUnitTargetedId = "t";

	private int _unitId = -1;
	private string _sequenceId;
	private int _unitTargetedId = -1;

	public CommandUnitAction(){}

	public CommandUnitAction(int p_unitId, string p_sequenceId, int p_unitTargetedId)
	{
		_unitId = p_unitId;
		_sequenceId = p_sequenceId;
		_unitTargetedId = p_unitTargetedId;
	}

	public void LoadData(Dictionary<string, object> p_dic)
	{
		// Every key must be present, or the indexer throws KeyNotFoundException. Values go through
		// ToString, so boxed ints and numeric strings both parse.
		_unitId = int.Parse(p_dic[kUnitId].ToString());
		_sequenceId = p_dic[kSequenceId].ToString();
		_unitTargetedId = int.Parse(p_dic[kUnitTargetedId].ToString());
	}

	public string GetType()
	{
		return "CommandUnitAction";
	}

	public Dictionary<string, object> GetData()
	{
		Dictionary<string, object> dic = new Dictionary<string, object> 
		{
			{kUnitId, _unitId}, 
			{kSequenceId , _sequenceId}, 
			{kUnitTargetedId , _unitTargetedId}
		};

		return dic;
	}

	public void Execute()
	{
		Unit unit = Unit.m_allUnits.Find((u)=>{return u.m_id == _unitId;});
		if(unit != null)
		{
			SequenceData sequence = null;
			// The close action is checked before the ranged one, so if both share an id the close
			// sequence wins; an id that matches neither does nothing.
			if(unit.m_unitData.m_actionClose != null && _sequenceId == unit.m_unitData.m_actionClose.m_id)
			{
				sequence = unit.m_unitData.m_actionClose;
			}
			else if(unit.m_unitData.m_actionRanged != null && _sequenceId == unit.m_unitData.m_actionRanged.m_id)
			{
				sequence = unit.m_unitData.m_actionRanged;
			}
			if(sequence != null)
			{
				// The target may be gone; Find then yields null, and LaunchActionSequence plays
				// the sequence without target entries.
				Unit target = Unit.m_allUnits.Find((u)=>{return u.m_id == _unitTargetedId;});
				unit.m_ai.LaunchActionSequence(target, sequence);
			}
		}
		else
		{
			Debug.Log("unit not found (hp) " + _unitId);
		}
	}
}
