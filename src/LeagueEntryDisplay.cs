/*
 * Renders one LeagueEntry as a row: background colour, rank text, name, score and optional trophy
 * icon. With m_userCurrent it shows the user's entry in the session's current league, refreshed on
 * start, enable and league updates. Otherwise it shows whatever entry SetLeague was given, usually
 * by a list. A null entry shows question-mark text.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class LeagueEntryDisplay : MonoBehaviour 
{
    public LeagueEntry m_leagueEntry;
    public Image m_background;
    public Color m_colorUser;
    public Color m_colorOther;
    public Color m_colorOther2;
    public Text m_rank;
    public Text m_name;
    public Text m_score;
    public Image m_scoreIcon;
    public Sprite m_trophySprite;
    public Text m_production;
    public GameObject m_productionRoot;
    public bool m_hideZeroProduction;
    public bool m_rankOrdinal;
    public bool m_userCurrent;
    public bool m_rankColored;

    /// <summary>
    /// Set through SetLeague; true for odd rows, giving the alternating background.
    /// </summary>
    private bool m_specialBackground;
    private bool _previousRanking;

    public void Start()
    {
        NotificationSystem.Subscribe(this, false);
        if (m_userCurrent)
        {
            UpdateUserLeagueEntry();
        }
    }

    void OnEnable()
    {
        if (m_userCurrent)
        {
            UpdateUserLeagueEntry();
        }
    }

    private void UpdateUserLeagueEntry()
    {
        LeagueEntry entry = null;
        if (Session.LeagueCurrent != null)
        { entry = Session.LeagueCurrent.UserEntry; }
        SetLeague(entry, false, false);
    }

    public void SetLeague(LeagueEntry p_leagueEntry, bool specialBackground = false, bool p_previousRanking = false)
    {
        m_leagueEntry = p_leagueEntry;
        m_specialBackground = specialBackground;
        _previousRanking = p_previousRanking;
        UpdateDisplay();
    }

    public void HandleEvent(LeagueUpdateEvent p_event)
    {
        if (m_userCurrent)
        {
            UpdateUserLeagueEntry();
        }
        else
        {
            UpdateDisplay();
        }
    }

    private void UpdateDisplay()
    {
        if (m_leagueEntry != null)
        {
            if (m_background != null)
            {
                // The user's own row is recognised by comparing the entry name with the current
                // nickname.
                if (m_leagueEntry.m_name == Session.UserCurrent.NickName)
                {
                    m_background.color = m_colorUser;
                }
                else 
                {
                    m_background.color = m_colorOther;
                    if (m_specialBackground)
                    {
                        m_background.color = m_colorOther2;
                    }
                    else
                    {
                        m_background.color = m_colorOther;
                    }
                }
            }
            if (m_rank != null)
            {
                // Ordinal text comes from the key "league.rank." plus the rank. If it is empty or
                // m_rankOrdinal is off, it falls back to the number and a dot, so rank 3 shows
                // "3.".
                string rankText = LanguageManager.GetStringForKey("league.rank." + m_leagueEntry.Rank.ToString());
                if (!string.IsNullOrEmpty(rankText) && m_rankOrdinal)
                {
                    m_rank.text = rankText;
                }
                else
                {
                    m_rank.text = m_leagueEntry.Rank.ToString() + ".";
                }
                if (m_rankColored)
                {
                    // Needs the entry's league to still be alive, since the weak link is
                    // dereferenced here.
                    m_rank.color = m_leagueEntry.League.Data.Color;
                }
            }
            if (m_name != null)
            {
                m_name.text = m_leagueEntry.m_name;
            }
            if (m_score != null)
            {
                m_score.text = m_leagueEntry.Score.ToString();
            }
            // In previous-ranking mode the score icon switches to the trophy sprite.
            if (_previousRanking && m_scoreIcon != null && m_trophySprite != null)
            {
                m_scoreIcon.sprite = m_trophySprite;
            }
            // The production row is hidden whenever an entry is shown.
            if (m_production != null && m_productionRoot != null)
            {
                m_productionRoot.SetActive(false);
            }
        }
        else
        {
            if (m_rank != null)
            { m_rank.text = "?"; }
            if (m_name != null)
            { m_name.text = string.Empty; }
            if (m_score != null)
            { m_score.text = "???"; }
            if (m_production != null)
            { m_production.text = "???"; }
        }
    }

    public void OpenDetails()
    {
        // Does nothing without an entry.
        if(m_leagueEntry != null)
        { WorldMapPopup.OpenPlayerInfo(transform, 30, m_leagueEntry); }
    }
}
