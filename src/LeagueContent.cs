/*
 * Holds the league table read from content data and serves it through static lookups. ParseData
 * rebuilds the list of LeagueReward records from the "data" array, one record per element, then
 * sorts the list by trophy threshold. The constructor stores the instance that every static member
 * reads, so the lookups return null, or need that instance to exist, until one has been created.
 * Name lookups compare m_name exactly, and the first match wins on duplicate names.
 */
using UnityEngine;
using EVDENIX;
using System.Collections.Generic;
using System.Collections;

public class LeagueContent : ContentRevision
{
    /// <summary>
    /// The most recently constructed instance; all static accessors go through it.
    /// </summary>
    static LeagueContent _instance;
    private List<LeagueReward> _leagueRewards = new List<LeagueReward>();

    public LeagueContent()
    {
        // Each construction replaces the shared instance, so the statics see the last one built.
        _instance = this;
    }

    public static LeagueContent Instance
    {
        get
        { return _instance; }
    }

    /// <summary>
    /// Returns the live list rather than a copy, or null with no instance, so callers see later
    /// reparses directly.
    /// </summary>
    public static List<LeagueReward> Leagues
    {
        get
        {
            List<LeagueReward> res = null;
            if (_instance != null)
            { res = _instance._leagueRewards; }
            return res;
        }
    }

    public override void ParseData(IDictionary p_data, bool p_saveJson)
    {
        if (p_data.Contains("data"))
        {
            IList packsData = p_data["data"] as IList;
            // An empty array leaves both the previous league list and the base state untouched;
            // the base parse and the clear run only when there is at least one element.
            if (packsData.Count > 0)
            {
                base.ParseData(p_data, p_saveJson);
                _leagueRewards.Clear();
                for (int i = 0; i < packsData.Count; i++)
                {
                    IDictionary current = packsData[i] as IDictionary;

                    // Name
                    string name = current["name_key"].ToString();

                    // Threshold
                    int threshold = -1;
                    // A null min_trophies keeps the threshold at -1, which the sort and
                    // Reward(int) treat as a league with no trophy range.
                    if (current["min_trophies"] != null)
                    {
                        threshold = int.Parse(current["min_trophies"].ToString());
                    }

                    // Top player reward
                    IDictionary rewardTopJson = current["top_reward"] as IDictionary;
                    // Other player reward
                    IDictionary rewardOtherJson = current["other_reward"] as IDictionary;

                    Price rewardTop = new Price(rewardTopJson);
                    Price rewardOther = new Price(rewardOtherJson);

                    // Parsed with no fallback, so a null or non-numeric value throws and stops the
                    // parse of the remaining elements.
                    float topSizeFactor = float.Parse(current["top_size_factor"].ToString());

                    string stageUnlock = string.Empty;

                    // The unlock name is kept only when both keys are present and non-null and the
                    // type is exactly "feature"; any other case leaves it empty.
                    if (current.Contains("stage_unlock_type") && current["stage_unlock_type"] != null &&
                        current.Contains("stage_unlock") && current["stage_unlock"] != null)
                    {
                        string stageUnlockType = current["stage_unlock_type"].ToString();
                        if (stageUnlockType == "feature")
                        {
                            stageUnlock = current["stage_unlock"].ToString();
                        }
                    }
                    // To keep a consistent data structure, value from reward json is taken as Top Size Max.
                    int topSizeMin = int.MaxValue;
                    // Without top_size_max the value stays int.MaxValue, which TopSizeMax also
                    // returns for unknown names.
                    if (current.Contains("top_size_max"))
                    {
                        topSizeMin = int.Parse(current["top_size_max"].ToString());
                    }

                    LeagueReward leagueData = new LeagueReward(name, rewardTop, rewardOther, topSizeFactor, topSizeMin, stageUnlock, threshold);

                    _leagueRewards.Add(leagueData);
                }

                // Thresholds ascend and any negative threshold sorts after them. For example,
                // thresholds 400, -1 and 0 end up as 0, 400, -1, which Next and Reward(int) rely
                // on.
                _leagueRewards.Sort((LeagueReward leagueA, LeagueReward leagueB) =>
                    {
                        if (leagueA.m_threshold < 0)
                        { return 1; }
                        if (leagueB.m_threshold < 0)
                        { return -1; }
                        return leagueA.m_threshold.CompareTo(leagueB.m_threshold);
                    });
            }
        }
    }

    /// <summary>
    /// Returns int.MaxValue when the name is unknown or no instance exists.
    /// </summary>
    public static int TopSizeMax(string p_name)
    {
        int result = int.MaxValue;
        LeagueReward data = Reward(p_name);
        if (data != null)
        {
            result = data.m_topSizeMax;
        }
        return result;
    }

    /// <summary>
    /// Returns 0 when the name is unknown or no instance exists.
    /// </summary>
    public static float TopSizeFactor(string p_name)
    {
        float topSizeFactor = 0.0f;
        LeagueReward data = Reward(p_name);
        if (data != null)
        {
            topSizeFactor = data.m_topSizeFactor;
        }
        return topSizeFactor;
    }

    public static LeagueReward Reward(string p_name)
    {
        if (_instance != null)
        { return _instance._leagueRewards.Find((LeagueReward l) => { return l.m_name == p_name; }); }
        return null;
    }

    /// <summary>
    /// Follows the sorted order and returns null for the last league. An unknown league gives index
    /// -1, so the first league is returned when the list is not empty.
    /// </summary>
    public static LeagueReward Next(LeagueReward p_league)
    {
        LeagueReward next = null;
        int index = IndexOf(p_league);
        if (index < _instance._leagueRewards.Count - 1)
        {
            next = _instance._leagueRewards[index + 1];
        }
        return next;
    }

    /// <summary>
    /// Matches by name, not by reference, so a LeagueReward from another parse still resolves; the
    /// result is -1 when the name is absent.
    /// </summary>
    public static int IndexOf(LeagueReward p_league)
    {
        int res = _instance._leagueRewards.FindIndex((LeagueReward l) => { return l.m_name == p_league.m_name; });
        return res;
    }

    public static LeagueReward FirstLeague
    {
        get
        {
            LeagueReward firstLeague = null;
            if (_instance != null && _instance._leagueRewards.Count > 0)
            {
                firstLeague = _instance._leagueRewards[0];
            }
            return firstLeague;
        }
    }

    /// <summary>
    /// Because the list ascends with negative thresholds at the end, FindLast yields the highest
    /// league whose threshold is at most p_trophies. With thresholds 0, 400 and 800, 500 trophies
    /// gives the 400 league. Negative thresholds never match, and a count below every threshold
    /// gives null.
    /// </summary>
    public static LeagueReward Reward(int p_trophies)
    {
        return _instance._leagueRewards.FindLast((LeagueReward l) => { return l.m_threshold >= 0 && l.m_threshold <= p_trophies; });
    }
}
