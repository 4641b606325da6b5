/*
 * Fills a fixed set of slot transforms with entries from the session's current league, sorted
 * alphabetically by name and optionally without the user's own entry. It runs once, at Start: each
 * slot's old children are destroyed, then one prefab is placed per slot in order. Entries beyond
 * the slot count are not shown, and extra slots stay empty.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class LeaguePlayerDisplay : MonoBehaviour 
{
    public Transform m_slots;
    public GameObject m_prefab;
    public bool m_displayUser;

    void Start()
    {
        UpdateDisplay();
    }
       
    private void CleanSlots()
    {
        for (int i = 0; i < m_slots.childCount; i++)
        {
            Transform t = m_slots.GetChild(i);
            CleanSlot(t);
        }
    }

    private void CleanSlot(Transform p_transform)
    {
        if (p_transform != null)
        {
            for (int i = 0; i < p_transform.childCount; i++)
            {
                Transform t = p_transform.GetChild(i);
                if (t != null)
                {
                    Destroy(t.gameObject);
                }
            }
        }
    }

    private void UpdateDisplay()
    {
        List<LeagueEntry> leagueLeaders = new List<LeagueEntry>();
        if (Session.LeagueCurrent != null)
        {
            leagueLeaders.AddRange(Session.LeagueCurrent.Entries);
        }
        if (!m_displayUser)
        {
            // The user's entry is found by nickname and removed when m_displayUser is off.
            leagueLeaders.RemoveAll((LeagueEntry e) => { return e.m_name == Session.UserCurrent.NickName; });
        }
        // Ordered by name, not by score.
        leagueLeaders = leagueLeaders.OrderBy(p => p.m_name).ToList();
        CleanSlots();
        for (int i = 0; i < m_slots.childCount; i++)
        {
            Transform t = m_slots.GetChild(i);
            if (i < leagueLeaders.Count)
            {
                GameObject go = GameObject.Instantiate(m_prefab) as GameObject;
                go.transform.SetParent(t, false);
                go.GetComponent<LeagueEntryDisplay>().SetLeague(leagueLeaders[i], false, false);
            }
            else
            {
                break;
            }
        }
    }
}
