/*
 * Shows one league's name, trophy range, icons, banner and unlock label, and greys leagues above
 * the viewer's current league. It follows the session's current league, refreshed on enable and on
 * each LeagueUpdateEvent, until SetLeagueData supplies a league, which stops that refresh.
 * UpdateDisplay looks the current league up in LeagueContent by name to decide highlighting,
 * shading and the next league's range. Until the tutorial is done, the current league is a new
 * League built from the first league in the content list.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class LeagueDataDisplay : MonoBehaviour 
{
    public GameObject m_backgroundCurrent;
    public Text m_name;
    public Text m_threshold;
    public Image m_icon;
    public Image m_iconBig;
    public Image m_banner;
    public Text m_unlockLabel;
    /// <summary>
    /// Uniform scale applied to this object only when it shows the current league.
    /// </summary>
    public float m_scale;
    public bool m_colorName;
    public bool m_desaturateOtherBanners;
    public bool m_shadeOtherIcon;

    protected LeagueReward _leagueData;
    private League _currentLeague;
    /// <summary>
    /// Set by SetLeagueData; once true, enable and update events keep the supplied league instead
    /// of the session's.
    /// </summary>
    private bool _customLeague;

    private void Awake()
    {
        if (m_banner != null)
        {
            // Copies the banner material so that setting _Desaturate affects only this banner, not
            // every image sharing the asset.
            m_banner.material = Instantiate(m_banner.material);
        }
    }

    void Start()
    {
        NotificationSystem.Subscribe(this, false);
        // If SetLeagueData ran before Start, the supplied league is kept; data is taken from the
        // current league only when none was given.
        if (_currentLeague == null)
        {
            SetLeagueCurrent();
        }
        else if (_leagueData == null && _currentLeague != null)
        {
            _leagueData = _currentLeague.Data;
        }
        UpdateDisplay();
    }

    // League update handling
    public void HandleEvent(LeagueUpdateEvent p_event)
    {
        if (!_customLeague)
        { SetLeagueCurrent(); }
        UpdateDisplay();
    }

    void SetLeagueCurrent()
    {
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            _currentLeague = Session.LeagueCurrent;
        }
        else
        {
            // Needs LeagueContent loaded with at least one league, since FirstLeague is null
            // otherwise.
            _currentLeague = new League(LeagueContent.FirstLeague.m_name, 0, string.Empty); 
        }
        if (_currentLeague != null)
        {
            _leagueData = _currentLeague.Data;
        }
    }

    void OnEnable()
    {
        if (!_customLeague)
        { SetLeagueCurrent(); }
        UpdateDisplay();
    }

    /// <summary>
    /// A null p_leagueCurrent keeps the current league already held, so highlighting and shading
    /// still compare against it.
    /// </summary>
    public void SetLeagueData(LeagueReward p_leagueData, League p_leagueCurrent)
    {
        _customLeague = true;
        _leagueData = p_leagueData;
        if (p_leagueCurrent != null)
        { _currentLeague = p_leagueCurrent; }
        UpdateDisplay();
    }

    public void DesaturateBanner()
    {
        if (m_banner != null && m_banner.material.HasProperty("_Desaturate"))
        {
            m_banner.material.SetFloat("_Desaturate", 1.0f);
        }
    }

    private void UpdateDisplay()
    {
        // With no league data, nothing on screen is changed.
        if (_leagueData != null)
        {
            LeagueReward next = null;
            bool currentLeagueData = false;
            bool currentLeagueOrBelow = false;
            if (_currentLeague != null)
            {
                // The current league's name must exist in LeagueContent, because the lookup result
                // is used without a null check.
                LeagueReward dataCurrent = LeagueContent.Reward(_currentLeague.Data.m_name);
                if (dataCurrent.m_name == _leagueData.m_name)
                { currentLeagueData = true; }
                // True when the shown league's threshold is at or below the current one's; a shown
                // threshold of -1 always counts as at or below.
                if (_leagueData.m_threshold <= dataCurrent.m_threshold)
                { currentLeagueOrBelow = true; }
                next = LeagueContent.Next(_leagueData);
            }
            if (m_name != null)
            {
                m_name.text = _leagueData.NameLocalized;
                if (m_colorName)
                { m_name.color = _leagueData.Color; }
            }
            if (m_threshold != null)
            {
                // Builds the trophy range. With thresholds 400 and a next league at 800 it reads
                // "400 - 799"; a next threshold of 0 or less gives "400+". With no next league,
                // which includes having no current league, it is just "400", and a negative
                // threshold clears the text.
                if (_leagueData.m_threshold >= 0)
                {
                    m_threshold.text = _leagueData.m_threshold.ToString();
                    if (next != null)
                    { 
                        if (next.m_threshold > 0)
                        {
                            m_threshold.text += " - " + (next.m_threshold - 1); 
                        }
                        else
                        {
                            m_threshold.text += "+";
                        }
                    }
                }
                else
                { m_threshold.text = string.Empty; }
            }
            if (m_backgroundCurrent != null)
            {
                m_backgroundCurrent.SetActive(false);
                if (currentLeagueData)
                {
                    // Only the entry for the current league is scaled and has its background
                    // shown.
                    transform.localScale = new Vector3(m_scale, m_scale, m_scale);
                    m_backgroundCurrent.SetActive(true);
                }
            }
            if (m_icon != null)
            {
                m_icon.sprite = _leagueData.Icon;
                // Leagues above the current one are greyed only when m_shadeOtherIcon is set; the
                // colour is not assigned otherwise.
                if (m_shadeOtherIcon && !currentLeagueOrBelow)
                { m_icon.color = Color.grey; }
            }
            if (m_iconBig != null)
            {
                m_iconBig.sprite = _leagueData.IconBig;
                if (m_shadeOtherIcon && !currentLeagueOrBelow)
                { m_iconBig.color = Color.grey; }
            }
            // The banner is desaturated only for leagues above the current one when
            // m_desaturateOtherBanners is set, and restored otherwise.
            if (m_banner != null && m_banner.material.HasProperty("_Desaturate"))
            {
                if (m_desaturateOtherBanners && !currentLeagueOrBelow)
                {
                    m_banner.material.SetFloat("_Desaturate", 1.0f);
                }
                else
                {
                    m_banner.material.SetFloat("_Desaturate", 0.0f);
                }
                if (m_shadeOtherIcon && !currentLeagueOrBelow)
                { m_banner.color = Color.grey; }
            }
            if (m_unlockLabel != null)
            {
                if (_leagueData != null && !string.IsNullOrEmpty(_leagueData.m_stageUnlock))
                {
                    // The label text comes from the localization key "unlock." followed by the
                    // unlock name.
                    m_unlockLabel.text = LanguageManager.GetStringForKey("unlock." + _leagueData.m_stageUnlock);
                }
                else
                {
                    m_unlockLabel.text = string.Empty;
                }
            }
        }
    }
}
