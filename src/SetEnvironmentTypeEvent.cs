/*
 * Carries a new environment type and logs the change when the event is created.
 */
using UnityEngine;

public class SetEnvironmentTypeEvent
{
    public EnvironmentType m_type;

    public SetEnvironmentTypeEvent(EnvironmentType p_environmentType)
    {
        m_type = p_environmentType;
        Debug.Log("Environment Type changed to " + p_environmentType);
    }
}
