using UnityEngine;

/// <summary>
/// Published when an fx object has been instantiated for a source (a Unit, a Group, ...).
/// </summary>
public class InstantiateFxEvent
{
    public GameObject m_fx;
    public object m_source;
}
