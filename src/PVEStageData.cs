/*
 * Stage asset holding an enemy plan as JSON text; Load parses it into the Army for a given team,
 * and IsCampaign tells whether a campaign stage uses this stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PVEStageData : ScriptableObject
{
    // Inspector
    public string m_name;
    public bool m_PVEPassive;

    // Info
    public string m_plan;
    public SequenceData m_specificLandingSequence;
    public int m_unitsLevel;

    public Army m_army;

    // Unlockable
    public UnitData m_unlockUnit;
    public UnitData m_unlockHero;
    public bool m_unlockTurtle;
    public bool m_unlockHeroShop;
    public string m_unlockBuilding;

    public bool IsCampaign
    {
        get
        {
            // Matches campaign stages by stage name rather than by reference.
            return Session.Data.m_campaign.Find((CampaignStage c) => (c.Data != null && c.Data.m_name == m_name)) == null ? false : true;
        }
    }

    // Functions
    public void Load(TeamPlayer p_team)
    {
        // The placeholder key is rewritten in place, so a second Load finds nothing left to
        // replace.
        m_plan = m_plan.Replace("map_name_key", "outpost_name_key");
        m_army = ParserArmy.ParseArmy(MiniJSON.Json.Deserialize(m_plan) as System.Collections.IDictionary, p_team);
        m_army.m_id = m_name;
        m_army.m_ownerName = m_name;
    }
}
