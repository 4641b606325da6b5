/*
 * A sequence step that calls one serialized static method and then always calls Finish. The method
 * receives the sequence, this step, and any parameters that GetParameters adds from the
 * notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class CustomStep : SequenceStep
{

    public SerializedMethod m_function;


    public CustomStep(Vector2 p_nodePos)
    : base(p_nodePos)
    {

    }

    override public string ActionStepType
    {
        get { return "Custom Step"; }
    }


    public void Invoke(Sequence p_action, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {

        // The argument order is fixed: the sequence first and this step second. Parameters from
        // GetParameters come after them.
        List<object> parameters = new List<object>(2);
        parameters.Add(p_action);
        parameters.Add(this);
        m_function.GetParameters(ref parameters, p_notificationParameter);

        m_function.Invoke(null, parameters.ToArray());
        Finish(p_action);
    }
}
