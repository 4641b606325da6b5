/*
 * Holds one action of a sequence as five serializable lists, one per step kind, along with the
 * m_onUpdateEnabled flag and an editor node position. Steps merges the lists into one flat list
 * for code that needs every step at once. RemoveStep sends a step back to the list that matches
 * its runtime type. SequenceData keeps a list of these.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVDENIX.Unity;

[Serializable]
public class ActionData
{
    public bool m_onUpdateEnabled;
    [HideInInspector]
    public Vector2 m_nodePos = new Vector2(300, 300);
    public List<ConditionStep> m_conditions = new List<ConditionStep>();

    public List<EffectStep> m_effects = new List<EffectStep>();
    public List<FxStep> m_fxs = new List<FxStep>();
    public List<TargettingStep> m_computeTargets = new List<TargettingStep>();
    public List<CustomStep> m_genericSteps = new List<CustomStep>();

    /// <summary>
    /// Builds a new list on every get, so adding to or removing from the result does not change the
    /// stored lists. The order is fixed: fx steps, then conditions, effects, targeting steps and
    /// custom steps. For example, 2 fx steps and 1 condition give [fx0, fx1, cond0].
    /// </summary>
    public List<SequenceStep> Steps
    {
        get
        {
            List<SequenceStep> steps = new List<SequenceStep>();
            for (int i = 0; i < m_fxs.Count; i++)
            {
                FxStep step = m_fxs[i];
                steps.Add(step);
            }
            for (int i = 0; i < m_conditions.Count; i++)
            {
                ConditionStep step = m_conditions[i];
                steps.Add(step);
            }
            for (int i = 0; i < m_effects.Count; i++)
            {
                EffectStep step = m_effects[i];
                steps.Add(step);
            }
            for (int i = 0; i < m_computeTargets.Count; i++)
            {
                TargettingStep step = m_computeTargets[i];
                steps.Add(step);
            }
            for (int i = 0; i < m_genericSteps.Count; i++)
            {
                CustomStep step = m_genericSteps[i];
                steps.Add(step);
            }
            return steps;
        }
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of a step type is not removed, and a type that
    /// is not listed is ignored. A null p_step throws NullReferenceException when GetType is
    /// called. List.Remove takes out only the first equal entry.
    /// </summary>
    public void RemoveStep (object p_step)
    {
        if (p_step.GetType()==typeof(FxStep))
        {
            m_fxs.Remove((FxStep)p_step);
        }
        else if (p_step.GetType() == typeof(EffectStep))
        {
            m_effects.Remove((EffectStep)p_step);
        }
        else if (p_step.GetType() == typeof(TargettingStep))
        {
            m_computeTargets.Remove((TargettingStep)p_step);
        }
        else if (p_step.GetType() == typeof(CustomStep))
        {
            m_genericSteps.Remove((CustomStep)p_step);
        }
        else if (p_step.GetType() == typeof(ConditionStep))
        {
            m_conditions.Remove((ConditionStep)p_step);
        }
    }
}
