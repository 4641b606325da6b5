/*
 * Posts the configured audio events through AudioGlobalEmitter when the component starts and when
 * it is destroyed, skipping null or empty names; TriggerEvent posts any event on demand.
 */
using UnityEngine;

public class AudioEmitter : MonoBehaviour
{
    public string m_eventOnStart;
    public string m_eventOnDestroy;

    #region Methods
    public void TriggerEvent(string p_event)
    {
        AudioGlobalEmitter.PostEvent(p_event);
    }
    #endregion

    #region UnityCallback

    void Start()
    {
        if (string.IsNullOrEmpty(m_eventOnStart) == false)
        {
            AudioGlobalEmitter.PostEvent(m_eventOnStart);
        }  
    }

    void OnDestroy()
    {
        if (string.IsNullOrEmpty(m_eventOnDestroy) == false)
        {
            AudioGlobalEmitter.PostEvent(m_eventOnDestroy);
        } 
    }
    #endregion
}
