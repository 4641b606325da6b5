/*
 * Offers the current map's hint video: a notification icon opens a dialog, and the dialog plays
 * the movie full screen. At start the component removes its GameObject when the map has no video
 * hint.
 */
using UnityEngine;
using EVDENIX.Unity;

public class OutpostVideoHint : MonoBehaviour
{
    public GameObject m_cancel;
    public GameObject m_iconNotification;
    public GameObject m_dialog;
    private bool _dialogActive;

    void Start()
    {
        if (string.IsNullOrEmpty(Session.MapCurrent.m_videoHint))
        {
            Destroy(this.gameObject);
        }
        else
        {
            UpdateDisplay();
        }
    }

    // Functions
    public void DisplayDialog()
    {
        _dialogActive = true;
        UpdateDisplay();
    }

    public void HideDialog()
    {
        _dialogActive = false;
        UpdateDisplay();
    }

    public void PlayVideoHint()
    {
        if (!string.IsNullOrEmpty(Session.MapCurrent.m_videoHint))
        {
            NotificationSystem.Publish(new WatchPlanTipsEvent(Session.MapCurrent));

            // The AutoLogout background reboot threshold is set to 300 before the movie takes over
            // the screen.
            AutoLogout.m_thresholdBackgroundReboot = 300;
            Handheld.PlayFullScreenMovie(Session.MapCurrent.m_videoHint);
        }
    }

    // Private Functions    
    private void UpdateDisplay()
    {
        // An analytics screen view is logged on each refresh while the dialog is open after the
        // tutorial, with the map name key as custom dimension 2.
        if (_dialogActive && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
                    .SetScreenName("Plan Tips popup")
                    .SetCustomDimension(2, Session.MapCurrent.m_nameKey));
        }

        // The icon and the dialog with its cancel button are shown alternately.
        m_iconNotification.SetActive(!_dialogActive);
        m_dialog.SetActive(_dialogActive);
        m_cancel.SetActive(_dialogActive);
    }
}
