/*
 * Builds campaign stages from dictionary rows and exposes them as IBattle entries. The constructor
 * reads ordering, location and name key, then prerequisite strings and an unlock type. It writes
 * unlock results into the PVEStageData that StagesContainer.PVEData holds under the same name key.
 * Static helpers search Session.Data.m_campaign for a stage by ordering, for the hero-shop unlock,
 * or for the stage that unlocks a given unit. CreateCampaignStage is the factory that discards
 * rows without matching stage data.
 */
using EVDENIX.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CampaignStage : IBattle
{
    /// <summary>
    /// Not serialized; the Data property looks it up again by m_nameKey on first access.
    /// </summary>
    [NonSerialized]
    private PVEStageData _data;
    /// <summary>
    /// Campaign position, also substituted for [N] in the localized names.
    /// </summary>
    public int m_ordering;
    public string m_nameKey;
    public int m_locationIndex;

    /// <summary>
    /// Zero means no requirement; filled from the prerequisite strings.
    /// </summary>
    public int m_requirementHeroLevel;
    public int m_requirementHeroNumber;
    public int m_requirementTroopLevel;
    public int m_requirementTroopNumber;
    /// <summary>
    /// Set only by the master_lock_level unlock type.
    /// </summary>
    public int m_masterlockLevel;
    private BattleReward _reward;

    public CampaignStage(IDictionary p_dic)
    {
        // Rows without stage_name_key leave every field at its default; rows with it must carry
        // integer text under stage_location_index and ordering.
        if (p_dic.Contains("stage_name_key"))
        {
            m_locationIndex = int.Parse(p_dic["stage_location_index"].ToString());
            m_ordering = int.Parse(p_dic["ordering"].ToString());
            m_nameKey = p_dic["stage_name_key"].ToString();

            m_requirementHeroLevel = 0;
            m_requirementHeroNumber = 0;
            m_requirementTroopLevel = 0;
            m_requirementTroopNumber = 0;

            // Unlock fields are reset before this row is applied because they live on the
            // PVEStageData from the shared container, not on this stage.
            if (Data != null)
            {
                Data.m_unlockHeroShop = false;
                Data.m_unlockHero = null;
                Data.m_unlockUnit = null;
                Data.m_unlockTurtle = false;
                Data.m_unlockBuilding = null;
                string hero = null;

                if (p_dic.Contains("hero_prerequisite") && p_dic["hero_prerequisite"] != null)
                {
                    hero = p_dic["hero_prerequisite"].ToString();
                }

                // Format is count/level, so "3/10" gives count 3 and level 10; any other number of
                // parts leaves both at zero.
                if (!string.IsNullOrEmpty(hero))
                {
                    var split = hero.Split('/');
                    if (split.Length == 2)
                    {
                        m_requirementHeroNumber = int.Parse(split[0].ToString());
                        m_requirementHeroLevel = int.Parse(split[1].ToString());
                    }
                }

                string troop = null;
                if (p_dic.Contains("troop_prerequisite") && p_dic["troop_prerequisite"] != null)
                {
                    troop = p_dic["troop_prerequisite"].ToString();
                }

                if (!string.IsNullOrEmpty(troop))
                {
                    var split = troop.Split('/');
                    if (split.Length == 2)
                    {
                        m_requirementTroopNumber = int.Parse(split[0].ToString());
                        m_requirementTroopLevel = int.Parse(split[1].ToString());
                    }
                }

                // An unknown type leaves all unlock fields in their reset state.
                if (p_dic.Contains("stage_unlock_type") && p_dic["stage_unlock_type"] != null)
                {
                    string type = p_dic["stage_unlock_type"].ToString();
                    if (type == "turtle")
                    {
                        Data.m_unlockTurtle = true;
                    }
                    else if (type == "hero_shop_tutorial")
                    {
                        Data.m_unlockHeroShop = true;
                    }
                    else if (type == "troop")
                    {
                        if (p_dic.Contains("stage_unlock") && p_dic["stage_unlock"] != null)
                        {
                            string unlockedUnit = p_dic["stage_unlock"].ToString();
                            if (unlockedUnit != null)
                            {
                                // The unit is found by name key in Session.AllUnits; an unmatched
                                // name leaves the unlock null, and the hero branch below works the
                                // same way.
                                var unit = Session.AllUnits.Find(u => u.m_nameKey == unlockedUnit);
                                if (unit != null)
                                {
                                    Data.m_unlockUnit = unit;
                                }
                            }
                        }
                    }
                    else if (type == "hero")
                    {
                        if (p_dic.Contains("stage_unlock") && p_dic["stage_unlock"] != null)
                        {
                            string unlockedUnit = p_dic["stage_unlock"].ToString();
                            if (unlockedUnit != null)
                            {
                                var unit = Session.AllUnits.Find(u => u.m_nameKey == unlockedUnit);
                                if (unit != null)
                                {
                                    Data.m_unlockHero = unit;
                                }
                            }
                        }
                    }
                    else if (type == "master_lock_level")
                    {
                        if (p_dic.Contains("stage_unlock") && p_dic["stage_unlock"] != null)
                        {
                            m_masterlockLevel = int.Parse(p_dic["stage_unlock"].ToString());
                        }
                    }
                    else if (type == "building")
                    {
                        Data.m_unlockBuilding = p_dic["stage_unlock"].ToString();
                    }
                }
            }
        }
    }

    public static CampaignStage CampaignStageForIndex(int p_progression)
    {
        // First stage whose ordering equals the argument, or null.
        return Session.Data.m_campaign.Find(c => c.m_ordering == p_progression);
    }

    public static CampaignStage CampaignStageUnlockingHeroShop()
    {
        // Reads Data on each stage it checks, which can trigger lookups and error logs.
        return Session.Data.m_campaign.Find(c => c.Data.m_unlockHeroShop == true);
    }

    /// <summary>
    /// Finds the first stage whose unlock hero (for heroes) or unlock unit (otherwise) is this
    /// exact unit; setting i to Count ends the loop. Returns an empty string if none matches,
    /// otherwise the localized lock text with [N] replaced by that stage's ordering, such as 4.
    /// </summary>
    public static string CampaignLockedString(UnitData p_unitData)
    {
        string lockedMessage = string.Empty;
        CampaignStage lockedStage = null;
        List<CampaignStage> cs = Session.Data.m_campaign;
        if (p_unitData.m_isHero)
        {
            for (int i = 0; i < cs.Count; ++i)
            {
                var c = cs[i];
                if (c.Data.m_unlockHero == p_unitData)
                {
                    lockedStage = c;
                    i = cs.Count;
                }
            }
        }
        else
        {
            for (int i = 0; i < cs.Count; ++i)
            {
                var c = cs[i];
                if (c.Data.m_unlockUnit == p_unitData)
                {
                    lockedStage = c;
                    i = cs.Count;
                }
            }
        }
        if (lockedStage != null)
        {
            lockedMessage = LanguageManager.GetStringForKey("label.lockcampaign").Replace("[N]", lockedStage.m_ordering.ToString());
        }
        return lockedMessage;
    }

    /// <summary>
    /// Cached after a successful lookup; a failed lookup logs an error and runs again on the next
    /// access, since _data stays null.
    /// </summary>
    public PVEStageData Data
    {
        get 
        {
            if (_data == null)
            {
                _data = StagesContainer.PVEData.Find(p => p.m_name == m_nameKey);
                if (_data == null)
                {
                    Debug.LogError(m_nameKey + " not found");
                }
            }
            return _data;
        }
    }

    /// <summary>
    /// Returns null when no PVEStageData matches the stage's name key.
    /// </summary>
    public static CampaignStage CreateCampaignStage(IDictionary p_dic)
    {
        CampaignStage stage = new CampaignStage(p_dic);
        if (stage.Data == null)
        {
            stage = null;
        }
        return stage;
    }

    public void SetReward(BattleReward p_reward)
    {
        _reward = p_reward;
    }

    public Price GetBattleTax()
    {
        // Every campaign stage shares the session's campaign battle tax.
        return Session.CampaignBattleTax;
    }

    public BattleReward GetReward()
    {
        // Null until SetReward is called.
        return _reward;
    }

    public BattleType GetBattleType()
    {
        return BattleType.Campaign;
    }

    public string GetName()
    {
        // Same localized text as GetMapName.
        return LanguageManager.GetStringForKey("worldmap.campaign").Replace("[N]", m_ordering.ToString());
    }

    public string GetOpponentName()
    {
        return LanguageManager.GetStringForKey("outpost.skulls");
    }

    public string GetMapName()
    {
        return LanguageManager.GetStringForKey("worldmap.campaign").Replace("[N]", m_ordering.ToString());
    }

    public void SetName(string p_name) { }

    public int LocationIndex
    {
        get { return m_locationIndex; }
    }
}
