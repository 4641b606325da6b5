/*
 * Rebuilds the current user's mines, camps and storages from server lists, and acknowledges the
 * building actions that need no parsing. Each *_get handler checks for its list key and calls the
 * matching Parse method, which clears the user's list and refills it entry by entry, then reports
 * true. A missing key reports false and leaves the list untouched. The Parse methods are public,
 * so a reply can be fed to them directly. Timestamp fields that arrive as null become -1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ParserBuildings
{
    #region MINES
    public static void mines_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("mines"))
        {
            ParseMine(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    /// <summary>
    /// Clears m_mines first, so the list mirrors the latest reply. Entries missing any of the five
    /// required keys are dropped without notice.
    /// </summary>
    public static void ParseMine(IDictionary p_response)
    {
        Session.UserCurrent.m_mines.Clear();

        IList l_dataList = p_response["mines"] as IList;

        for (int i = 0; i < l_dataList.Count; ++i)
        {
            IDictionary l_data = l_dataList[i] as IDictionary;

            if (
                l_data.Contains("last_harvest_at")
                && l_data.Contains("level")
                && l_data.Contains("resource_type")
                && l_data.Contains("index")
                && l_data.Contains("next_level_at")
                )
            {
                // resource_type must match a CurrencyType member name, or Enum.Parse throws and
                // the remaining entries are not read.
                CurrencyType l_type = (CurrencyType)System.Enum.Parse(typeof(CurrencyType), l_data["resource_type"].ToString());
                int l_index = int.Parse(l_data["index"].ToString());

                int l_level = int.Parse(l_data["level"].ToString());
                // -1 stands for a null timestamp. For example, next_level_at null and
                // last_harvest_at 1000 build a Mine with upgradeEndTime -1 and lastHarvestTime
                // 1000.
                int l_upgradeEndTime = -1;
                int l_lastHarvestTime = -1;

                if (l_data["last_harvest_at"] != null)
                {
                    l_lastHarvestTime = int.Parse(l_data["last_harvest_at"].ToString());
                }

                if (l_data["next_level_at"] != null)
                {
                    l_upgradeEndTime = int.Parse(l_data["next_level_at"].ToString());
                }

                Session.UserCurrent.m_mines.Add(new Mine(l_type, l_index, l_level, l_upgradeEndTime, l_lastHarvestTime));
            }
        }
    }


    /// <summary>
    /// Action replies update no state here; the listener gets the reply with success true.
    /// </summary>
    public static void mines_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void mines_harvest(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void mines_league_harvest(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void mines_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    #endregion


    #region CAMP
    public static void camps_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("camps"))
        {
            ParseCamps(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    /// <summary>
    /// Same clear-and-refill as ParseMine. Entries missing name_key, level or next_level_at are
    /// skipped.
    /// </summary>
    public static void ParseCamps(IDictionary p_response)
    {
        Session.UserCurrent.m_camps.Clear();

        IList l_dataList = p_response["camps"] as IList;

        for (int i = 0; i < l_dataList.Count; ++i)
        {
            IDictionary l_data = l_dataList[i] as IDictionary;

            if (l_data.Contains("name_key") && l_data.Contains("level") && l_data.Contains("next_level_at"))
            {
                // The as-cast leaves the type null when name_key is not a string.
                string l_type = l_data["name_key"] as string;
                int l_level = int.Parse(l_data["level"].ToString());
                int l_upgradeEndTime = -1;

                if (l_data["next_level_at"] != null)
                {
                    l_upgradeEndTime = int.Parse(l_data["next_level_at"].ToString());
                }

                Camp l_camp = new Camp(l_type, l_level, l_upgradeEndTime);
                Session.UserCurrent.m_camps.Add(l_camp);
            }
        }
    }

    public static void camps_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void camps_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void camps_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
    #endregion
    #region STORAGE
    public static void storages_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("storages"))
        {
            ParseStorage(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    /// <summary>
    /// Unlike the other two Parse methods, the list is cleared only when storages is a real list,
    /// so a null or non-list value keeps the current storages.
    /// </summary>
    public static void ParseStorage(IDictionary p_response)
    {
        IList l_dataList = p_response["storages"] as IList;

        if (l_dataList != null)
        {
            Session.UserCurrent.m_storages.Clear();

            for (int i = 0; i < l_dataList.Count; ++i)
            {
                // Entries are not key-checked as mines and camps are; each must carry
                // resource_type, index and level.
                IDictionary l_data = l_dataList[i] as IDictionary;
                CurrencyType l_type = (CurrencyType)System.Enum.Parse(typeof(CurrencyType), l_data["resource_type"].ToString());
                int l_index = int.Parse(l_data["index"].ToString());
                int l_level = int.Parse(l_data["level"].ToString());
                int l_nextLevelAt = -1;

                if (l_data["next_level_at"] != null)
                {
                    l_nextLevelAt = int.Parse(l_data["next_level_at"].ToString());
                }

                Session.UserCurrent.m_storages.Add(new Storage(l_type, l_index, l_level, l_nextLevelAt));
                // The bank's maximum for this currency is refreshed after each storage is added,
                // so capacity follows the storages rebuilt so far.
                Session.UserCurrent.Bank.UpdateMax(l_type);
            }
        }
    }

    public static void storages_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void storages_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void storages_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    #endregion
}
