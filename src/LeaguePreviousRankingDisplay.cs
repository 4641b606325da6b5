/*
 * Switches a panel to show a finished league's results. It puts the last league into the entry
 * list in previous-ranking mode and into the LeagueDisplay and LeagueDataDisplay below it, hides
 * the listed objects and centres the horizontal layout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LeaguePreviousRankingDisplay : MonoBehaviour 
{
    public List<GameObject> m_objectsToDeactivate;
    public HorizontalLayoutGroup m_horizontalLayoutGroup;
    public LeagueEntryList m_entryDisplay;
    public bool m_displayed;

    public void SetLeagueResult(LeagueResult p_leagueResult)
    {
        // Marks that results have been shown, before any of the views are updated.
        m_displayed = true;

        if (m_entryDisplay != null)
        {
            m_entryDisplay.SetLeague(p_leagueResult.m_lastLeague, true);
        }
        for (int i = 0; i < m_objectsToDeactivate.Count; i++)
        {
            GameObject go = m_objectsToDeactivate[i];
            go.SetActive(false);
        }
        // This lookup runs after the objects are hidden, and GetComponentInChildren without
        // arguments skips inactive objects, so displays under the hidden objects are not reached.
        LeagueDisplay oldLeagueDisplay = GetComponentInChildren<LeagueDisplay>();
        if (oldLeagueDisplay != null)
        {
            oldLeagueDisplay.SetLeague(p_leagueResult.m_lastLeague);
        }

        LeagueDataDisplay leagueData = GetComponentInChildren<LeagueDataDisplay>();
        if (leagueData != null)
        {
            // Passing null keeps the display's existing current league for its highlighting.
            leagueData.SetLeagueData(p_leagueResult.m_data, null);
        }

        if (m_horizontalLayoutGroup != null)
        {
            m_horizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
        }
    }
}
