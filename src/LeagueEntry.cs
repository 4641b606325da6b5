/*
 * Represents one player's row in a league: a name used as the identifier, a score changed only
 * through IncreaseScore, and a weak link to the owning League. Rank is recomputed on each read by
 * sorting the league's entries by score, and OutpostOwned scans all outposts for those owned under
 * the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LeagueEntry
{
    public string m_name; // unique identifier
    private int _score;

    /// <summary>
    /// A weak reference, so the entry does not keep its league alive; League returns null once the
    /// target is collected.
    /// </summary>
    private WeakReference _league;

    public LeagueEntry(League p_league, string p_name, int p_score)
    {
        _league = new WeakReference(p_league);
        m_name = p_name;
        _score = p_score;
    }

    public League League
    {
        get
        {
            League res = null;
            if (_league != null)
            {
                res = _league.Target as League;
            }
            return res;
        }
    }

    public void IncreaseScore(int p_addScore)
    {
        _score += p_addScore;
    }

    /// <summary>
    /// One-based rank among the league's entries by descending score. With scores 80, 80 and 50,
    /// the entry with 50 is rank 3. It is 0 when the league is gone or no entry has this name.
    /// </summary>
    public int Rank
    {
        get
        {
            int rank = 0;
            if (this.League != null)
            {
                List<LeagueEntry> myEntries = this.League.Entries.OrderByDescending(l => l.Score).ToList();
                rank = myEntries.FindIndex((LeagueEntry l) => { return l.m_name == m_name; }) + 1;
            }
            return rank;
        }
    }

    public int Score
    {
        get
        { return _score; }
    }

    public List<Outpost> OutpostOwned
    {
        get
        {
            List<Outpost> playerOutposts = new List<Outpost>();
            for (int i = 0; i < StagesContainer.Outposts.Count; i++)
            {
                Outpost o = StagesContainer.Outposts[i];
                // Outposts owned by the environment are excluded even if their owner name matches.
                if (o.Owner != OutpostOwner.Environment && o.OwnerName == m_name)
                {
                    playerOutposts.Add(o);
                }
            }
            return playerOutposts;
        }
    }
}
