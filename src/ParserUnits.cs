/*
 * Rebuilds the user's troop and hero stock from server lists and applies unit evolutions.
 * troops_get and heroes_get pull their list and hand it to ParseUnitStockInternal. Its flag picks
 * which half of the roster is cleared and which units are kept, and it then publishes a
 * RosterUpdateEvent carrying that flag. heroes_buy only refreshes the bank, and upgrade and
 * accelerate replies are passed through as successful.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class ParserUnits
{
    #region TROOPS
    public static void troops_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("troops"))
        {
            ParseUnitStock(p_response);

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void heroes_get(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("heroes"))
        {
            ParseHeroes(p_response);

            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void ParseUnitStock(IDictionary p_response)
    {
        IEnumerable l_unitsData = p_response["troops"] as IEnumerable;
        ParseUnitStockInternal(l_unitsData);
    }

    public static void ParseHeroes(IDictionary p_response)
    {
        IEnumerable l_unitsData = p_response["heroes"] as IEnumerable;
        ParseUnitStockInternal(l_unitsData, false);
    }

    /// <summary>
    /// p_parseTroops true clears troops and keeps non-hero units; false clears heroes and keeps
    /// heroes.
    /// </summary>
    private static void ParseUnitStockInternal(IEnumerable p_units, bool p_parseTroops = true)
    {
        if(p_parseTroops)
        { 
            Session.UserCurrent.UnitRoster.ClearTroops();
        }
        else
        {
            Session.UserCurrent.UnitRoster.ClearHeroes();
        }

        foreach (IDictionary l_unitData in p_units)
        {
            // unit_name_key takes precedence over name_key; entries with neither are skipped.
            string l_unitNameKey = null;

            if (l_unitData.Contains("unit_name_key"))
            {
                l_unitNameKey = l_unitData["unit_name_key"].ToString();
            }
            else if (l_unitData.Contains("name_key"))
            {
                l_unitNameKey = l_unitData["name_key"].ToString();
            }

            if (l_unitNameKey != null)
            {
                // Names not found in Session.AllUnits give null and the entry is skipped below.
                UnitData l_unitType = Session.AllUnits.Find(c => c.m_nameKey == l_unitNameKey);

                // A missing quantity counts as one unit, and a missing or null new_unit_at becomes
                // -1.
                int l_unitCount = 1;
                if (l_unitData.Contains("quantity"))
                {
                    l_unitCount = int.Parse(l_unitData["quantity"].ToString());
                }

                int l_unitEndTime = -1;
                if(l_unitData.Contains("new_unit_at") && l_unitData["new_unit_at"] !=null)
                {
                    l_unitEndTime = int.Parse(l_unitData["new_unit_at"].ToString());
                }
 
                // m_isHero != p_parseTroops keeps a unit only when it belongs to the list being
                // parsed, so a hero found in the troops list is ignored.
                if (l_unitType != null && l_unitType.m_isHero != p_parseTroops)
                {
                    // Stock is written only once the tutorial is done, but evolutions are parsed
                    // either way.
                    if (Session.UserCurrent.TutoState == TutorialState.Done)
                    {
                        Session.UserCurrent.UnitRoster.SetStock(l_unitType, l_unitCount, l_unitEndTime);
                    }

                    // Evolutions must arrive as List<object>; any other type reaches
                    // ParseUnitEvolutions as null, the same as a missing key.
                    if (l_unitData.Contains("evolutions"))
                    {
                        UnitEvolutionsContainer.ParseUnitEvolutions(l_unitType, l_unitData["evolutions"] as List<object>);
                    }
                    else
                    {
                        UnitEvolutionsContainer.ParseUnitEvolutions(l_unitType, null);
                    }
                }
            }
        }

        NotificationSystem.Publish<RosterUpdateEvent>(new RosterUpdateEvent(p_parseTroops));
    }

    public static void heroes_buy(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("money"))
        {
            Session.UserCurrent.Bank.Set(p_response["money"] as IDictionary);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void units_upgrade(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void units_accelerate(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    #endregion
}
