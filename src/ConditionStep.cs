/*
 * A sequence step that runs a list of serialized boolean methods and then either finishes, raising
 * its triggered event, or raises m_eventOnFail. m_mode decides whether all of the methods or any
 * one of them must return true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ConditionStep : SequenceStep
{

    public List<SerializedMethod> m_conditions;

    public ConditionMode m_mode;
    public string m_eventOnFail;

    public ConditionStep(Vector2 p_nodePos) : base(p_nodePos)
    {
    }
    override public string ActionStepType
    {
        get { return "Condition"; }
    }
    public void Invoke(Sequence p_action, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // ok starts true, so an empty condition list, or a mode other than All or Any, always
        // reaches Finish. In Any mode with results false, true, ok becomes false and then true,
        // and the loop stops at the second method.
        bool ok = true;
        for (int i = 0; i < m_conditions.Count; i++)
        {
            SerializedMethod condition = m_conditions[i];
            // The sequence is always the first argument, and GetParameters appends the rest. Each
            // method is called with a null target and its result is cast to bool, so a method that
            // returns anything other than a bool throws InvalidCastException.
            List<object> parameters = new List<object>(1);
            parameters.Add(p_action);
            condition.GetParameters(ref parameters, null);
            bool result = (bool)condition.Invoke(null, parameters.ToArray());
            if (m_mode == ConditionMode.All)
            {
                if (!result)
                {
                    ok = false;
                    break;
                }
            }
            else if (m_mode == ConditionMode.Any)
            {
                if (result)
                {
                    ok = true;
                    break;
                }
                else
                {
                    ok = false;
                }
            }
        }
        if (ok)
        {
            Finish(p_action);
        }
        else
        {
            // On failure nothing is raised when there is no sequence or no fail event name.
            if (p_action != null && !string.IsNullOrEmpty(m_eventOnFail))
            {
                p_action.HandleEvent(m_eventOnFail);
            }
        }
    }
}
