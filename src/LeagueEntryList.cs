/*
 * Builds a league's ranking list: one LeagueEntryDisplay cell per entry, ordered by descending
 * score, plus reward headers. UpdateCarouselData keeps cells already bound to current entries,
 * destroys other children, adds cells for new entries, then moves every cell to the end in sorted
 * order and rebinds it. It follows the session's league until SetLeague supplies one, which can
 * also turn on previous-ranking mode for the cells.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class LeagueEntryList : MonoBehaviour
{
    public Transform m_root;
    public GameObject m_cell;
    public GameObject m_headerReward;
    public RectTransform m_content;

    private List<GameObject> _cellActive = new List<GameObject>();
    private League _league;
    private bool _customLeague;

    private bool _previousRanking;

    private GameObject _headerRewardTop;
    private GameObject _headerRewardNormal;

    void Start()
    {
        if (_league == null)
        { _league = Session.LeagueCurrent; }
        NotificationSystem.Subscribe(this, false);
        UpdateCarouselData();
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {   
            // The screen is logged only after the tutorial is done.
            GoogleAnalyticsV3.instance.LogScreen("League");
        }
    }

    void OnEnable()
    {
        if (!_customLeague)
        { _league = Session.LeagueCurrent; }
        UpdateCarouselData();
    }

    public void SetLeague(League p_league, bool p_previousRanking = false)
    {
        _customLeague = true;
        _league = p_league;
        _previousRanking = p_previousRanking;
        UpdateCarouselData();
    }

    public void HandleEvent(LeagueUpdateEvent p_event)
    {
        if (m_root != null)
        {
            UpdateCarouselData();
        }
    }

    public void RemoveCell(GameObject p_cell)
    {
        _cellActive.Remove(p_cell);
        GameObject.Destroy(p_cell);
    }

    public GameObject AddCell()
    {
        GameObject go = GameObject.Instantiate(m_cell, Vector3.zero, Quaternion.identity) as GameObject;
        go.transform.SetParent(m_root, false);
        _cellActive.Add(go);
        return go;
    }

    public void UpdateCarouselData()
    {
        // Sorted league entries
        List<LeagueEntry> entries = new List<LeagueEntry>();
        // entries shrinks as existing cells are matched, while sortedEntries keeps the full
        // ranking for reordering.
        entries.AddRange(_league.Entries.OrderByDescending(p => p.Score));
        List<LeagueEntry> sortedEntries = new List<LeagueEntry>(entries);
        Dictionary<LeagueEntry, GameObject> cellByEntry = new Dictionary<LeagueEntry, GameObject>();

        // Clear inactive cells
        for (int i = 0; i < m_root.childCount; i++)
        {
            GameObject go = m_root.GetChild(i).gameObject;
            if (go != null)
            {
                LeagueEntryDisplay entryDisplay = go.GetComponent<LeagueEntryDisplay>();
                if (entryDisplay != null && entryDisplay.m_leagueEntry != null)
                {
                    // Contains uses the list's default equality, so a cell is reused only while it
                    // is bound to an entry in the new list.
                    if (entries.Contains(entryDisplay.m_leagueEntry))
                    {
                        cellByEntry[entryDisplay.m_leagueEntry] = go;
                        entries.Remove(entryDisplay.m_leagueEntry);
                    }
                    else
                    {
                        RemoveCell(go);
                    }
                }
                else
                {
                    // Children without a bound entry, including headers from the previous pass,
                    // are removed here, so UpdateHeaders creates them again on each update.
                    RemoveCell(go);
                }
            }
        }

        // New rows are appended, then all rows are moved to the end in sorted order. The
        // alternating background depends on the sorted index.
        for (int i = 0; i < entries.Count; i++)
        {
            LeagueEntry currentEntry = entries[i];
            GameObject newLeagueEntry = AddCell();
            cellByEntry[currentEntry] = newLeagueEntry;
        }
        for (int i = 0; i < sortedEntries.Count; i++)
        {
            GameObject cell = cellByEntry[sortedEntries[i]];
            cell.transform.SetAsLastSibling();
            // Rows at odd sorted indexes (second, fourth, ...) get the alternate background.
            cell.GetComponent<LeagueEntryDisplay>().SetLeague(sortedEntries[i], i % 2 == 1, _previousRanking);
        }
        UpdateHeaders();
        LayoutRebuilder.MarkLayoutForRebuild(m_content);
    }

    private void UpdateHeaders()
    {
        // Update header top player reward
        _headerRewardTop = GameObject.Instantiate(m_headerReward, Vector3.zero, Quaternion.identity) as GameObject;
        _headerRewardTop.transform.SetParent(m_root, false);
        _headerRewardTop.GetComponent<LeagueRewardDisplay>().SetReward(_league.Data, true);
        _headerRewardTop.transform.SetSiblingIndex(0);

        // Update header normal player reward
        if (_league.Entries.Count > _league.TopSize)
        {
            _headerRewardNormal = GameObject.Instantiate(m_headerReward, Vector3.zero, Quaternion.identity) as GameObject;
            _headerRewardNormal.transform.SetParent(m_root, false);
            _headerRewardNormal.GetComponent<LeagueRewardDisplay>().SetReward(_league.Data, false);
        }

        if (_headerRewardNormal != null)
        {
            int index = _league.TopSize;
            // Check if is necessary because the margins on carousel already generate an space
            if (_league.Entries.Count > index)
            {
                // With 10 entries and TopSize 5, the header is appended last and moved to
                // childCount minus 6. That places it just before the sixth-ranked cell, between
                // the top five and the rest.
                _headerRewardNormal.transform.SetSiblingIndex(m_root.childCount - (_league.Entries.Count - index + 1));
            }
            else
            {
                // A header kept from an earlier pass is destroyed once the league no longer has
                // more entries than its top size.
                Destroy(_headerRewardNormal);
            }
        }
    }
}
