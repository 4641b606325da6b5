/*
 * Shows the share button only while a recording has succeeded and recording is enabled, checking
 * both every frame. Share asks ReplayKitSystem to open the share dialog under the same conditions.
 */
using UnityEngine;
using MiniJSON;

public class ReplayShare : MonoBehaviour
{
    public GameObject m_buttonShare;

    public void Share()
    {
        if (ReplayKitSystem.m_recordSuccess)
        {
            if (ReplayKitSystem.RecordEnabled)
            {
                NotificationSystem.Publish(new ReplayKitShareRecordEvent());
            }
        }
    }

	// Update is called once per frame
    void Update()
    {
        if (m_buttonShare != null)
            m_buttonShare.SetActive(ReplayKitSystem.m_recordSuccess && ReplayKitSystem.RecordEnabled);
    }
}
