/*
 * Runs one action instance for a SequenceAgent. The constructor sorts the ActionData's condition,
 * custom, targeting, effect and fx steps into lists keyed by each step's event name. HandleEvent,
 * and HandleEventNotification for notifications this sequence sent, then runs the steps registered
 * under that event name. Steps find their subjects through GetElements, which reads named groups
 * from m_context, the hit objects carried by the event, or the context's target list. Effects are
 * built per target and passed to EffectSystem, and fx are passed to FxSystem. Start raises
 * "OnStart".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EVDENIX.Unity;
using UnityEngine;

//Handle element in wich action is executed 
//Allow to pass from a step to another during a sequence execution
public class Sequence
{
    /// <summary>
    /// Held weakly, so Agent returns null once the agent has been collected, and HandleEvent then
    /// ignores every event.
    /// </summary>
    private WeakReference _agent;
    public Dictionary<string, object> m_contextPermanent = new Dictionary<string, object>();

    /// <summary>
    /// Each dictionary maps an event name to the steps listening for it, kept in template order.
    /// </summary>
    private Dictionary<string, List<CustomStep>> _dicCustomSteps = new Dictionary<string, List<CustomStep>>();
    private Dictionary<string, List<ConditionStep>> _dicConditionSteps = new Dictionary<string, List<ConditionStep>>();
    private Dictionary<string, List<TargettingStep>> _dicTargettingSteps = new Dictionary<string, List<TargettingStep>>();
    private Dictionary<string, List<EVDENIX.Unity.EffectStep>> _dicEffectSteps = new Dictionary<string, List<EVDENIX.Unity.EffectStep>>();
    private Dictionary<string, List<EVDENIX.Unity.FxStep>> _dicFxSteps = new Dictionary<string, List<EVDENIX.Unity.FxStep>>();

    public SequenceAgent Agent
    {
        get
        {
            return _agent != null ? _agent.Target as SequenceAgent : null;
        }
    }

    public List<Sequence> m_sequenceChildren;
    public Sequence m_sequenceParent;
    public string m_name;

    public ActionData m_template;
    public Dictionary<string, object> m_context;

    public float OnUpdateTimer { get; set; }

    /// <summary>
    /// While true, HandleEvent ignores every event.
    /// </summary>
    public bool m_finished;

    public Sequence(SequenceAgent p_agent, ActionData p_actionData, Dictionary<string, object> p_context, string p_name)
    {
        _agent = new WeakReference(p_agent);

        this.m_name = p_name;

        this.m_context = p_context;

        this.m_template = p_actionData;

        // The template and all five step lists must be non-null. Registration order does not
        // affect execution, because HandleEvent fixes the order of step kinds.
        RegisterSteps(ref _dicConditionSteps, m_template.m_conditions);
        RegisterSteps(ref _dicCustomSteps, m_template.m_genericSteps);
        RegisterSteps(ref _dicEffectSteps, m_template.m_effects);
        RegisterSteps(ref _dicFxSteps, m_template.m_fxs);
        RegisterSteps(ref _dicTargettingSteps, m_template.m_computeTargets);
    }

    /// <summary>
    /// Appends each step to the list for its m_event and creates that list on first use. A step
    /// that appears twice is appended twice and runs twice.
    /// </summary>
    private void RegisterSteps<T>(ref Dictionary<string, List<T>> p_dicSteps, List<T> p_steps) where T : SequenceStep
    {
        for (int i = 0; i < p_steps.Count; i++)
        {
            T data = p_steps[i];
            List<T> listStep = null;
            if (!p_dicSteps.ContainsKey(data.m_event))
            {
                listStep = new List<T>();
                p_dicSteps.Add(data.m_event, listStep);
            }
            else
            {
                listStep = p_dicSteps[data.m_event];
            }

            listStep.Add(data);
        }
    }

    public void Start()
    {
        HandleEvent("OnStart");
    }

    public void Clear()
    {
    }


    ~Sequence()
    {
        Clear();
    }

    /// <summary>
    /// Calls GetElements with the fallback off and returns its first item, or null for an empty
    /// result. With no group and no hit objects, this gives the agent's owner rather than the first
    /// context target.
    /// </summary>
    public object GetElement(string p_group = null, NotificationParameter p_parameters = null)
    {
        object res = null;
        List<object> elements = GetElements(p_group, p_parameters, false);
        if (elements != null && elements.Count > 0)
        {
            res = elements[0];
        }
        return res;
    }

    /// <summary>
    /// Matches the reserved group names first. kSelf returns the owner directly. The position and
    /// source keys are read with the dictionary indexer, so they must be present in m_context.
    /// </summary>
    public List<object> GetElements(string p_group = null, NotificationParameter p_parameters = null, bool p_fallbackTargets = true)
    {
        List<object> elements = null;
        if (p_group == SequenceSystem.kSelf)
        {
            return new List<object>() { Agent.Owner };
        }
        else if (p_group == SequenceSystem.kSelfPos)
        {
            elements = new List<object>() { m_context[SequenceSystem.kSelfPos] };
        }
        else if (p_group == SequenceSystem.kSource)
        {
            elements = new List<object>() { m_context[SequenceSystem.kSource] };
        }
        else if (p_group == SequenceSystem.kSourcePos)
        {
            elements = new List<object>() { m_context[SequenceSystem.kSourcePos] };
        }

        else if (p_group == SequenceSystem.kTargetPos)
        {
            elements = new List<object>() { m_context[SequenceSystem.kTargetPos] };
        }
        else if (!string.IsNullOrEmpty(p_group))
        {
            elements = new List<object>(1);
            if (m_context != null && m_context.ContainsKey(p_group) && m_context[p_group] != null)
            {
                Type objType = m_context[p_group].GetType();

                if (typeof(IEnumerable).IsAssignableFrom(objType) && objType != typeof(string))
                {
                    IEnumerable elems = (IEnumerable)m_context[p_group];
                    if (elems != null)
                    {
                        foreach (object e in elems)
                        {
                            elements.Add(e);
                        }
                    }
                }
                else
                {
                    elements.Add(m_context[p_group]);
                }
            }
        }
        else if (p_parameters != null && p_parameters.GetValue<object>(SequenceSystem.kHittenObject) != null)
        {
            elements = new List<object>(1);
            IList elems = (IList)p_parameters[SequenceSystem.kHittenObject];
            for (int j = 0; j < elems.Count; j++)
            {
                object e = elems[j];
                elements.Add(e);
            }
        }

        // Reached only when the group is null or empty and no hit objects exist. The fallback
        // copies the context's kTargets list, which must then be present. Otherwise the owner is
        // returned, or an empty list if the agent is gone.
        if (elements == null)
        {
            elements = new List<object>(1);
            if (p_fallbackTargets)
            {
                IList elems = (IList)m_context[SequenceSystem.kTargets];
                for (int j = 0; j < elems.Count; j++)
                {
                    object e = elems[j];
                    elements.Add(e);
                }
            }
            else if (Agent != null)
            {
                elements.Add(Agent.Owner);
            }
        }
        return elements;
    }

    public void HandleEventNotification(Notification p_notification = null)
    {
        // Only notifications sent by this sequence are handled.
        if (p_notification.Sender == this)
        {
            HandleEvent(p_notification.Name, p_notification.Parameters);
        }
    }

    public void HandleEvent(string p_eventName, NotificationParameter p_parameter = null)
    {
        if (m_finished == false && Agent != null)
        {
            if(p_parameter == null)
            {
                // Substitutes an empty parameter set, so steps and GetElements never receive null.
                p_parameter = NotificationParameter.Set(new object[] { });
            }
            // Step kinds always run in this order for one event: conditions, targeting, custom,
            // effects, fx. Later kinds therefore see any context changes made by earlier ones.
            if (_dicConditionSteps.ContainsKey(p_eventName))
            {
                List<ConditionStep> l = _dicConditionSteps[p_eventName];

                for (int i = 0; i < l.Count; i++)
                {
                    ConditionStep step = l[i];

                    HandleCondition(step, p_parameter);
                }
            }

            if (_dicTargettingSteps.ContainsKey(p_eventName))
            {
                List<TargettingStep> l = _dicTargettingSteps[p_eventName];
                for (int i = 0; i < l.Count; i++)
                {
                    TargettingStep step = l[i];
                    HandleSearchTarget(step, p_parameter);
                }
            }

            if (_dicCustomSteps.ContainsKey(p_eventName))
            {
                List<CustomStep> l = _dicCustomSteps[p_eventName];

                for (int i = 0; i < l.Count; i++)
                {
                    CustomStep step = l[i];
                    HandleGeneric(step, p_parameter);
                }
            }

            if (_dicEffectSteps.ContainsKey(p_eventName))
            {
                List<EVDENIX.Unity.EffectStep> l = _dicEffectSteps[p_eventName];
                for (int i = 0; i < l.Count; i++)
                {
                    EVDENIX.Unity.EffectStep step = l[i];

                    HandleEffect(step, p_parameter);
                }
            }

            if (_dicFxSteps.ContainsKey(p_eventName))
            {
                List<EVDENIX.Unity.FxStep> l = _dicFxSteps[p_eventName];
                for (int i = 0; i < l.Count; i++)
                {
                    EVDENIX.Unity.FxStep step = l[i];

                    HandleFx(step, p_parameter);
                }
            }
        }
    }

    private void HandleCondition(ConditionStep p_conditionStep, NotificationParameter p_parameter)
    {
        p_conditionStep.Invoke(this, p_parameter);
    }

    private void HandleGeneric(CustomStep p_actionStep, NotificationParameter p_parameter)
    {
        p_actionStep.Invoke(this, p_parameter);
    }

    private void HandleSearchTarget(TargettingStep p_searchTarget, NotificationParameter p_parameter)
    {
        // Uses only the first element of the source group. With none, it falls back to the agent's
        // owner.
        object element = GetElement(p_searchTarget.m_sourceGroup, p_parameter);
        p_searchTarget.Targetting(this, element);
    }

    private void HandleEffect(EVDENIX.Unity.EffectStep p_effectData, NotificationParameter p_parameter)
    {
        object source = Agent.Owner;
        // kSelfPos must be a context key, though its value may be null.
        object sourcePos = m_context[SequenceSystem.kSelfPos];
        List<object> targets = GetElements(p_effectData.m_targetGroup, p_parameter);

        for (int t = 0; t < targets.Count; t++)
        {
            object target = targets[t];

            // One Effect is created per target, and every Effect shares the same context
            // dictionary.
            EVDENIX.Unity.Effect e = new EVDENIX.Unity.Effect(p_effectData, m_context);
            e.m_source = source;
            e.m_target = target;

            // When the context gives no position, it is taken from the source agent's transform.
            // Since sourcePos is then assigned, every later target reuses that first lookup.
            if (sourcePos == null)
            {
                SequenceAgent a = SequenceSystem.Agent(e.m_source);
                if (a != null && a.m_transform != null)
                {
                    sourcePos = a.m_transform.position;
                }
            }

            // Only a Vector3 value is applied, so any other value leaves m_sourcePos at its
            // default.
            if (sourcePos != null && sourcePos.GetType() == typeof(Vector3))
            {
                e.m_sourcePos = (Vector3)sourcePos;
            }

            EVDENIX.Unity.EffectSystem.AddEffect(e);
        }

        // Finish is called once after all targets, even when the target list is empty.
        p_effectData.Finish(this, null);
    }

    private void HandleFx(FxStep p_fxData, NotificationParameter p_parameter)
    {
        object source = Agent.Owner;

        // Target-origin fx and Move or Thunder parenting spawn one fx per target. Every other case
        // spawns a single fx.
        if (p_fxData.m_origin == FxOrigin.Target
            || p_fxData.m_parentMode == FxParentMode.Move
            || p_fxData.m_parentMode == FxParentMode.Thunder)
        {
            List<object> targets = null;
            string destination = null;

            // The destination group is used only in Position mode. Otherwise it stays null, so
            // targets come from the hit objects or the kTargets fallback.
            if (p_fxData.m_destination == FxDestination.Position)
            {
                destination = p_fxData.m_positionDestination;
            }

            targets = GetElements(destination, p_parameter, true);

            // i equals t, so spawns are staggered: with m_delay 0.2 and three targets, the delays
            // are 0, 0.2 and 0.4.
            int i = 0;
            for (int t = 0; t < targets.Count; t++)
            {
                object target = targets[t];
                EVDENIX.Unity.FxSystem.AddFx(p_fxData, this, source, new List<object>() { target }, p_fxData.m_delay * i);
                i++;
            }
        }
        else
        {
            // A single fx with an empty target list, delayed by m_delay once.
            EVDENIX.Unity.FxSystem.AddFx(p_fxData, this, source, new List<object>(), p_fxData.m_delay);
        }
    }
}
