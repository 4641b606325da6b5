/*
 * Lists the leagues from LeagueContent as a track. Each league with a non-negative threshold gets
 * a LeagueDataDisplay cell, and dots before each league after the first mark progress up to a
 * given league. UpdateDisplay destroys and rebuilds all children each time. It can also scroll
 * once to the session's current league.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LeagueList : MonoBehaviour 
{
    public bool m_scrollToCurrentLeague;
    public Transform m_root;
    public GameObject m_prefab;
    public GameObject m_dotCheck;
    public GameObject m_dotUncheck;

    private League _league;

    private void Start()
    {
        if (_league == null)
        { _league = Session.LeagueCurrent; }
        UpdateDisplay();
    }

    public void SetLeague(League p_league)
    {
        _league = p_league;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        for (int i = 0; i < m_root.childCount; i++)
        {
            GameObject go = m_root.GetChild(i).gameObject;
            GameObject.Destroy(go);
        }
        // Without a league the index is -1, so every dot is unchecked.
        int lastLeagueIndex = _league != null ? LeagueContent.IndexOf(_league.Data) : -1;
        List<LeagueReward> leagues = LeagueContent.Leagues;
        RectTransform currentLeagueRT = null;
        for (int i = 0; i < leagues.Count; i++)
        {
            LeagueReward l = leagues[i];
            // With lastLeagueIndex 2, the dots before leagues 1 and 2 are checked and the rest
            // unchecked. Dots are added even before leagues with a negative threshold, which get
            // no cell.
            if (m_dotCheck != null && m_dotUncheck != null && i != 0)
            {
                if (i <= lastLeagueIndex)
                {
                    GameObject go = GameObject.Instantiate(m_dotCheck, Vector3.zero, Quaternion.identity) as GameObject;
                    go.transform.SetParent(m_root, false);
                }
                else
                {
                    GameObject go = GameObject.Instantiate(m_dotUncheck, Vector3.zero, Quaternion.identity) as GameObject;
                    go.transform.SetParent(m_root, false);
                }
            }
            if (l.m_threshold >= 0)
            {
                GameObject leagueGo = GameObject.Instantiate(m_prefab, Vector3.zero, Quaternion.identity) as GameObject;
                leagueGo.transform.SetParent(m_root, false);
                LeagueDataDisplay leagueDataDisplay = leagueGo.GetComponent<LeagueDataDisplay>();
                if (leagueDataDisplay != null)
                {
                    leagueDataDisplay.SetLeagueData(l, _league);
                }
                // Matches the session league by reference and skips the first league. Clearing the
                // flag makes the scroll happen only once for this component.
                if (m_scrollToCurrentLeague && Session.LeagueCurrent != null && l == Session.LeagueCurrent.Data && i != 0)
                {
                    m_scrollToCurrentLeague = false;
                    currentLeagueRT = leagueGo.GetComponent<RectTransform>();
                }
            }
        }

        if (currentLeagueRT != null)
        {
            // Scroll to current league
            ScrollRect scroll = GetComponentInChildren<ScrollRect>();
            if (scroll != null)
            {
                // Forces layout so the cell's anchored position is computed before it is read.
                Canvas.ForceUpdateCanvases();
                RectTransform scrollContentRT = scroll.content.GetComponent<RectTransform>();
                // Takes the negated y of the cell's top edge. With y -500, height 100 and pivot
                // 0.5, posY is 450, which lines that edge up with the content's reference point.
                float posY = -currentLeagueRT.anchoredPosition.y - (currentLeagueRT.sizeDelta.y * (1.0f - currentLeagueRT.pivot.y));
                scrollContentRT.anchoredPosition = new Vector2(scrollContentRT.anchoredPosition.x, posY);
            }
        }
    }
}
