/*
 * Sequence steps that choose the current battle in Session and then start scene or battle loading
 * through Session or SceneManager. Each step is a thin wrapper, and the Session methods called
 * here do the actual loading.
 */
using System;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class ActionSystemScene
{
    /// <summary>
    /// ConquestPVE loads the level as passive and wraps it in an Outpost that carries it as
    /// PVEData. RaidPVE creates a stage with id -1, and Campaign reuses the current campaign. Any
    /// other type keeps the previous BattleCurrent, but the opponent is still loaded.
    /// </summary>
    public static void LoadPVE(Sequence p_sequence, CustomStep p_step, PVEStageData p_level, BattleType p_type, NotificationParameter p_notificationParameter=null)
    {
        if (p_type == BattleType.ConquestPVE)
        {
            p_level.Load(TeamPlayer.Passive);
            Session.BattleCurrent = new Outpost(p_level.m_army.m_map.m_nameKey, false, null, null, -1, -1, -1, -1, new Price()) {PVEData = p_level};
        }
        else if(p_type == BattleType.RaidPVE)
        {
            Session.BattleCurrent = new PVEStage(-1,p_level.m_name);
        }
        else if (p_type == BattleType.Campaign)
        {
            Session.BattleCurrent = Session.CampaignCurrent;
        }

        Session.LoadOpponentPVE();
    }

    public static void LoadLevel(Sequence p_sequence, CustomStep p_step, string p_level, NotificationParameter p_notificationParameter = null)
    {
        SceneManager.LoadScene(p_level);
    }
    
    /// <summary>
    /// The world map flag is only ever set to true here, never cleared.
    /// </summary>
    public static void LoadUserCamp(Sequence p_sequence, CustomStep p_step, bool p_forceDisplayWorldMap,NotificationParameter p_notificationParameter = null)
    {
        if (p_forceDisplayWorldMap)
        {
            OpenWorldmap.ShouldDisplayWorldMap = true;
        }

        Session.LoadUserCamp();
    }

    public static void LoadUserOutpost(Sequence p_sequence, CustomStep p_step, Map p_map, NotificationParameter p_notificationParameter = null)
    {
        Session.LoadUserOutpost(p_map);
    }

    /// <summary>
    /// BattleCurrent is set to the new stage before the level is loaded and the passive start
    /// begins.
    /// </summary>
    public static void StartPVEAttack(Sequence p_sequence, CustomStep p_step, PVEStageData p_level, NotificationParameter p_notificationParameter = null)
    {
        PVEStage stage = new PVEStage(-1, p_level.m_name);

        Session.BattleCurrent = stage;
        // The stage's passive flag picks the team: true gives Active, false Passive.
        p_level.Load(p_level.m_PVEPassive ? TeamPlayer.Active : TeamPlayer.Passive);
        Session.StartPVEPassive();
    }
}
