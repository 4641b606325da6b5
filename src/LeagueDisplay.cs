/*
 * Shows the time left in a league as a countdown refreshed every frame, and opens the league info
 * popup on request. It tracks the session's current league unless SetLeague supplies one. A
 * supplied league hides the countdown's container and stops the per-frame text update.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class LeagueDisplay : MonoBehaviour 
{
    public Text m_endLeague;

    private League _league;
    private bool _customLeague;

    void Start()
    {
        NotificationSystem.Subscribe(this, false);
        if (_league == null)
        { _league = Session.LeagueCurrent; }
    }

    public void SetLeague(League p_league)
    {
        _customLeague = true;
        _league = p_league;
        UpdateDisplay();
    }

    public void ShowInfo()
    {
        PopupInfoDisplay.DisplayInfo("league.info.title", "league.info.content");
    }

    void OnEnable()
    {
        if (!_customLeague)
        { _league = Session.LeagueCurrent; }
        UpdateDisplay();
    }

    // League update handling
    public void HandleEvent(LeagueUpdateEvent p_event)
    {
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        if (m_endLeague != null)
        {
            // The label's parent is active only while showing the session's league.
            m_endLeague.transform.parent.gameObject.SetActive(!_customLeague);
        }
        // Calls Update directly so the text is set at once rather than on the next frame.
        Update();
    }

    void Update()
    {
        if (_league != null && !_customLeague && m_endLeague != null)
        {
            double endDate = _league.TimeLeft;
            // A negative time left is clamped to zero so an ended league reads zero.
            if (endDate < 0.0)
            {
                endDate = 0.0;
            }
            string timeLeft = TimerDisplay.StringForTime(endDate, true);
            // The localized template must contain "[TIME]" for the formatted time to appear.
            m_endLeague.text = LanguageManager.GetStringForKey("league.timeLeft").Replace("[TIME]", timeLeft);
        }
    }
}
