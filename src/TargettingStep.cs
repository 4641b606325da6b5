using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Step that builds a target list: it starts from every unit on the map, lets each filter method
/// (ActionSystemTargeting: list, source, then its own values) remove entries, stores the result in
/// the sequence context under m_targetGroup (the default targets when empty), then finishes.
/// </summary>
[Serializable]
public class TargettingStep : SequenceStep
{
    public string m_sourceGroup;
    public string m_targetGroup;
    public List<SerializedMethod> m_filters = new List<SerializedMethod>();

    public TargettingStep(Vector2 p_nodePos)
    : base(p_nodePos)
    {
    }

    override public string ActionStepType
    {
        get { return "Targetting"; }
    }

    public void Targetting(Sequence p_sequence, object p_source)
    {
        List<object> targets = new List<object>(Unit.m_allUnits.Count);
        for (int i = 0; i < Unit.m_allUnits.Count; i++)
        {
            targets.Add(Unit.m_allUnits[i]);
        }

        if (p_source != null)
        {
            for (int i = 0; i < m_filters.Count; i++)
            {
                SerializedMethod filter = m_filters[i];
                List<object> parameters = new List<object>(2);
                parameters.Add(targets);
                parameters.Add(p_source);
                filter.GetParameters(ref parameters, null);
                filter.Invoke(null, parameters.ToArray());
            }
        }

        string key = string.IsNullOrEmpty(m_targetGroup) ? SequenceSystem.kTargets : m_targetGroup;
        p_sequence.m_context[key] = targets;

        Finish(p_sequence);
    }
}
