/*
 * Carries an animation order for one unit as a dictionary. The index and rotation are written only
 * when they differ from 0 and Vector3.zero, and LoadData restores those defaults when the keys are
 * absent. Execute plays the order on every unit whose id matches.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Commmand for unit animation.
/// </summary>
public class CommandUnitAnimation : ICommand 
{

	static private readonly string kUnitId = "id";
	static private readonly string kAnim = "a";
	static private readonly string kIndex = "i";
	static private readonly string kRotation = "r";
	
	private int _unitId = -1;
	private UnitAnim _anim;
	private int _index;
	private Vector3 _rotation;

	public CommandUnitAnimation(){}
	
	public CommandUnitAnimation(int p_unitId, UnitAnim p_anim, int p_index, Vector3 p_rotation)
	{
		_unitId = p_unitId;
		_anim = p_anim;
		_index = p_index;
		_rotation = p_rotation;
	}

	public void LoadData(Dictionary<string, object> p_dic)
	{
		_unitId = int.Parse(p_dic[kUnitId].ToString());
		// The animation enum travels as its integer value, so reordering UnitAnim changes the
		// meaning of any stored or sent command.
		_anim = (UnitAnim)int.Parse(p_dic[kAnim].ToString());
		if(p_dic.ContainsKey(kIndex))
		{
			_index = int.Parse(p_dic[kIndex].ToString());
		}
		else
		{
			_index = 0;
		}
		if(p_dic.ContainsKey(kRotation))
		{
			_rotation = EVDENIX.Unity.Utils.ParseVector3(p_dic[kRotation].ToString());
		}
		else
		{
			_rotation = Vector3.zero;
		}
		
	}

	public Dictionary<string, object> GetData()
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add(kUnitId, _unitId);
		dic.Add(kAnim, (int)_anim);
		if(_index != 0)
		{
			dic.Add(kIndex, _index);
		}
		if(_rotation != Vector3.zero)
		{
			// Rotation is stored as Vector3.ToString text and read back by
			// EVDENIX.Unity.Utils.ParseVector3 in LoadData, so both sides must agree on that text
			// form.
			dic.Add(kRotation, _rotation.ToString());
		}
		
		return dic;
	}

	public string GetType()
	{
		return "CommandUnitAnimation";
	}

	public void Execute()
	{
		// Every match is processed, not just the first, and null entries in the shared list are
		// skipped.
		for (int i=0; i<Unit.m_allUnits.Count; i++)
		{
			Unit u = Unit.m_allUnits[i];
			if (u != null && u.m_id == _unitId)
			{
				u.m_animation.ExecuteAnim(_anim, _index, _rotation);
			}
		}
	}
}
