/*
 * Turns server replies to battle start and battle result requests into session state, then reports
 * the outcome to the caller's listener. Each start handler checks for its required key and applies
 * any mode-specific setup. It then calls ParseStartBattle, which stores the game id and replay
 * upload target, before invoking the listener with true. A missing key yields false with nothing
 * changed. Result handlers do no parsing and always report success, leaving the reply to the
 * listener.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class ParserBattle
{
    /// <summary>
    /// Success depends only on game_id. The listener runs after ParseStartBattle, so it can already
    /// read the new Session.GameId.
    /// </summary>
    public static void campaign_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("game_id"))
        {
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void raid_pve_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        if (p_response.Contains("game_id"))
        {
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void conquest_pve_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // Both keys are required here. The plan name selects stage data only when the current
        // battle is a conquest PvE one, and the cast to Outpost relies on that type check.
        if (p_response.Contains("game_id") && p_response.Contains("pve_plan_name_key"))
        {
            string pvePlanName = p_response["pve_plan_name_key"].ToString();
            if (Session.BattleCurrent.GetBattleType() == BattleType.ConquestPVE)
            {
                // Picks the stage whose m_name equals the pve_plan_name_key value from the reply.
                PVEStageData newPveData = StagesContainer.PVEData.Find((p) => { return p.m_name == pvePlanName; });
                (Session.BattleCurrent as Outpost).PVEData = newPveData;
            }
            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void raid_pvp_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // PvP starts are keyed on battle_plan, not game_id, so ParseStartBattle can run without a
        // game_id and then sets Session.GameId to null.
        if (p_response.Contains("battle_plan"))
        {
            // The plan is parsed as the passive team and registered as the opponent before the
            // owner name is filled in.
            Army opponentArmy = ParserArmy.ParseArmy(p_response["battle_plan"] as IDictionary, TeamPlayer.Passive);
            Session.SetOpponent(opponentArmy);
            // When owner is absent, m_ownerName keeps whatever ParseArmy gave it, and that value
            // still becomes the battle name below.
            if (p_response.Contains("owner"))
            {
                opponentArmy.m_ownerName = p_response["owner"].ToString();
            }

            if (Session.BattleCurrent != null)
            {
                Session.BattleCurrent.SetName(opponentArmy.m_ownerName);
            }

            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void conquest_pvp_start_battle(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        // Unlike the raid variant, no owner name or battle name is applied.
        if (p_response.Contains("battle_plan"))
        {
            Army opponentArmy = ParserArmy.ParseArmy(p_response["battle_plan"] as IDictionary, TeamPlayer.Passive);
            Session.SetOpponent(opponentArmy);

            ParseStartBattle(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    private static void ParseStartBattle(IDictionary p_response)
    {
        // Stays null when game_id is absent, so a previous game id is replaced rather than kept.
        string gameId = null;

        if (p_response.Contains("game_id"))
        {
            gameId = p_response["game_id"].ToString();
        }

        Session.GameId = gameId;

        // Upload info is replaced only when both keys are present; otherwise the value from an
        // earlier battle stays in place.
        if (p_response.Contains("upload_url") && p_response.Contains("upload_file_name"))
        {
            Session.ReplayUploadInfo = new ReplayUploadInfo(p_response["upload_url"].ToString(), p_response["upload_file_name"].ToString());
        }
    }

    /// <summary>
    /// Result handlers pass the raw reply through with success true; any result data is read by the
    /// listener.
    /// </summary>
    public static void campaign_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void raid_pve_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void raid_pvp_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void conquest_pve_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }

    public static void conquest_pvp_battle_result(IDictionary p_response, System.Action<IDictionary, bool> p_listener)
    {
        p_listener(p_response, true);
    }
}
