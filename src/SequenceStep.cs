/*
 * The serializable base class for sequence steps. It holds the event name that identifies the
 * step, an event to raise when the step finishes, notify flags, and the step's editor node
 * position and height. Subclasses override ActionStepType, which Name combines with m_event, and
 * call Finish to pass control on through Sequence.HandleEvent.
 */
using System;
using UnityEngine;

[Serializable]
public class SequenceStep
{
    public string m_event;
    public string m_eventTriggered;
    public bool m_notifyParent;
    public bool m_notifyChildren;

    /// <summary>
    /// The parameterless constructor keeps this default of (210, 50), while the other constructor
    /// replaces it.
    /// </summary>
    [HideInInspector]
    public Vector2 m_nodePos = new Vector2(210, 50);
    public float m_height = 350;

    public SequenceStep(Vector2 p_nodePos)
    {
        m_nodePos = p_nodePos;
    }
    public SequenceStep()
    {
    }

    /// <summary>
    /// For example, an EffectStep with m_event "Hit" is named "Effect Hit". An empty event gives
    /// the error text instead.
    /// </summary>
    public string Name
    {
        get
        {
            if (string.IsNullOrEmpty(m_event))
            {
                return "ERROR: EVENT NEEDED";
            }
            return ActionStepType + " " + m_event;
        }
    }
    virtual public string ActionStepType
    {
        get { return "ActionStep"; }
    }
    /// <summary>
    /// Raises nothing when there is no sequence or m_eventTriggered is empty. When no notification
    /// is given, one is created with NotificationParameter.Set() before the event is raised.
    /// </summary>
    public void Finish(Sequence p_sequence, EVDENIX.Unity.NotificationParameter p_notification = null)
    {

        if (p_sequence != null && !string.IsNullOrEmpty(m_eventTriggered))
        {
            if (p_notification == null)
            {
                p_notification = EVDENIX.Unity.NotificationParameter.Set();
            }
            p_sequence.HandleEvent(m_eventTriggered, p_notification);
        }
    }

    virtual public void HandleNotification(EVDENIX.Unity.Notification p_notification = null)
    {

    }
}
