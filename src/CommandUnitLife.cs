/*
 * Carries a health change for one unit as a serializable command. The full constructor or LoadData
 * fills the id, amount, effect tag and source position. GetData writes the same four values under
 * short keys. Execute looks the unit up by id in the global unit list and applies the change to
 * its life component.
 */
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;

public class CommandUnitLife : ICommand
{
    /// <summary>
    /// Stays -1 until the full constructor or LoadData sets it.
    /// </summary>
    private int _unitId = -1;
    private int _mod;
    private EffectTag _tag;
    private Vector3 _sourcePos;

    public CommandUnitLife(){}
    public CommandUnitLife(int p_unitId, int p_mod, EffectTag p_tag, Vector3 p_sourcePos)
    {
        _unitId = p_unitId;
        _mod = p_mod;
        _tag = p_tag;
        _sourcePos = p_sourcePos;
    }
    
    /// <summary>
    /// Short dictionary keys shared by LoadData and GetData, so each value is read back under the
    /// key it was written with.
    /// </summary>
    private static readonly string kUnitId = "id";
    private static readonly string kEffectTag = "t";
    private static readonly string kModification = "m";
    private static readonly string kSourcePos = "p";

    public void LoadData(Dictionary<string, object> p_dic)
    {
        // Each value goes through ToString before parsing, so both numeric and string entries
        // load; the position string is the one GetData produced with Vector3.ToString.
        _unitId = int.Parse(p_dic[kUnitId].ToString());
        _tag = (EffectTag)(int.Parse(p_dic[kEffectTag].ToString()));
        _mod = int.Parse(p_dic[kModification].ToString());
        _sourcePos = Utils.ParseVector3(p_dic[kSourcePos].ToString());
    }

    public string GetType()
    {
        return "CommandUnitLife"; 
    }

    public Dictionary<string, object> GetData()
    {
        var dic = new Dictionary<string,object>();
        dic[kUnitId] = _unitId;
        dic[kEffectTag] = (int) _tag;
        dic[kSourcePos] = _sourcePos.ToString();
        dic[kModification] = _mod;
        return dic;
    }

    public void Execute()
    {
        // When no unit has this id, the change is dropped and only logged.
        var unit = Unit.m_allUnits.Find(u => u.m_id == _unitId);
        if (unit != null)
        {
            unit.m_life.ApplyLifeModification(_mod, _tag, _sourcePos);
        }
        else
        {
            Debug.Log( "unit not found (hp) " + _unitId );
        }
    }
}
