/*
 * Turns server responses, given as nested IDictionary and IList values, into Session and
 * StagesContainer state, then calls p_listener with the original response and a success flag.
 * league_status and league_get set the current league; league_get also rebuilds the outposts and
 * fills the leaderboard. world_map_get, through ParseWorldMap, sets campaign data and rebuilds the
 * PVE and PVP stage lists, while world_map_refresh adds stages without clearing them first.
 * Numbers and booleans are read through ToString and then parsed, and most state changes end by
 * publishing WorldmapUpdateEvent so that listeners redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// -----------------------------------------------------------
/*
world_map_get parser
*/
public static class ParserWorldmap
{
    // -------------------------------------------------------
    // League Status
    public static void league_status(IDictionary p_response, Action<IDictionary, bool> p_listener)
    {
        // The listener is called in every case; result is true only when season_result is present.
        bool result = false;

        if (p_response.Contains("season_result"))
        {
            IDictionary seasonResult = p_response["season_result"] as IDictionary;
            string name = seasonResult["new_league_name_key"].ToString();
            int endAt = int.Parse(seasonResult["new_season_end_at"].ToString());

            // LeagueResult must be assigned before the next line reads m_newTrophies from it; the
            // new league gets an empty channel url.
            Session.LeagueCurrent = new League(name, endAt, string.Empty);
            Session.LeagueResult = new LeagueResult(seasonResult);
            Session.UserCurrent.Trophies = Session.LeagueResult.m_newTrophies;

            result = true;
        }

        p_listener(p_response, result);
    }

    // -------------------------------------------------------
    // League Update
    public static void league_get(IDictionary p_response, Action<IDictionary, bool> p_listener)
    {
        bool result = false;

        if (p_response.Contains("league") == true)
        {
            IDictionary leagueResponse = p_response["league"] as IDictionary;

            // All five keys must be present; otherwise nothing changes and the listener receives
            // false. channel_url is optional.
            if ((leagueResponse != null) && 
                (leagueResponse.Contains("name_key") == true) && 
                (leagueResponse.Contains("end_at") == true) &&
                (leagueResponse.Contains("leaderboard") == true) &&
                (leagueResponse.Contains("outposts") == true) &&
                (leagueResponse.Contains("battle_tax") == true))
            {
                // One battle tax is parsed per league and shared by every outpost built below.
                Price battleTaxHint = new Price(leagueResponse["battle_tax"] as IDictionary);

                string name = leagueResponse["name_key"].ToString();
                string channl_url = string.Empty;

                // A missing or null channel_url leaves the url as an empty string.
                if((leagueResponse.Contains("channel_url") == true) &&
                    (leagueResponse["channel_url"] != null))
                {
                    channl_url = leagueResponse["channel_url"].ToString();
                }

                int endAt = int.Parse(leagueResponse["end_at"].ToString());
                Session.LeagueCurrent = new League(name, endAt, channl_url);

                // Outposts are collected in a local list first and only swapped into
                // StagesContainer after the loop has finished.
                List<Outpost> outpostsParsed = new List<Outpost>();

                IList outposts = leagueResponse["outposts"] as IList;
                for (int i = 0; i < outposts.Count; ++i)
                {
                    IDictionary outpost = outposts[i] as IDictionary;

                    // An outpost missing any of these seven keys is skipped without notice.
                    // protected_until is not among them, but it is still read below.
                    if (outpost.Contains("name_key") &&
                        outpost.Contains("controlled_by_me") &&
                        outpost.Contains("user_nick") &&
                        outpost.Contains("attacked_by") &&
                        outpost.Contains("cannot_attack_until") &&
                        outpost.Contains("captured_at") &&
                        outpost.Contains("last_harvest_at"))
                    {
                        string nameKey = outpost["name_key"].ToString();
                        bool controlledByMe = bool.Parse(outpost["controlled_by_me"].ToString());
                        // A null nick or attacker stays null, and a null timestamp becomes -1; for
                        // example, cannot_attack_until "120" gives 120, while null gives -1.
                        string capturedBy = null;
                        if (outpost["user_nick"] != null)
                        {
                            capturedBy = outpost["user_nick"].ToString();
                        }
                        string attackedBy = null;
                        if (outpost["attacked_by"] != null)
                        {
                            attackedBy = outpost["attacked_by"].ToString();
                        }
                        int cannotAttackUntil = -1;
                        if (outpost["cannot_attack_until"] != null)
                        {
                            cannotAttackUntil = int.Parse(outpost["cannot_attack_until"].ToString());
                        }
                        int protectedUntil = -1;
                        if (outpost["protected_until"] != null)
                        {
                            protectedUntil = int.Parse(outpost["protected_until"].ToString());
                        }
                        int capturedAt = -1;
                        if (outpost["captured_at"] != null)
                        {
                            capturedAt = int.Parse(outpost["captured_at"].ToString());
                        }
                        int lastHarvestAt = -1;
                        if (outpost["last_harvest_at"] != null)
                        {
                            lastHarvestAt = int.Parse(outpost["last_harvest_at"].ToString());
                        }

                        // The constructor takes protectedUntil before cannotAttackUntil, the
                        // reverse of the order in which they are parsed.
                        Outpost outpostParsed = new Outpost(nameKey, controlledByMe, capturedBy, attackedBy,
                            protectedUntil, cannotAttackUntil, capturedAt, lastHarvestAt, battleTaxHint);
                        outpostsParsed.Add(outpostParsed);
                    }
                }

                // Assign found outposts to the stage container
                StagesContainer.Outposts.Clear();
                StagesContainer.Outposts.AddRange(outpostsParsed);

                // Adding infos to the league
                IList leaderboardEntries = leagueResponse["leaderboard"] as IList;
                for (int i = 0; i < leaderboardEntries.Count; ++i)
                {
                    IDictionary leaderboardEntry = leaderboardEntries[i] as IDictionary;

                    if (leaderboardEntry.Contains("nick") &&
                        leaderboardEntry.Contains("score"))
                    {
                        // nick uses an as cast, so a non-string value becomes null; score is
                        // parsed from its string form.
                        string nick = leaderboardEntry["nick"] as string;
                        int score = int.Parse(leaderboardEntry["score"].ToString());

                        LeagueEntry entry = new LeagueEntry(Session.LeagueCurrent, nick, score);
                        Session.LeagueCurrent.Entries.Add(entry);
                    }
                }

                // Force update of the worldmap
                NotificationSystem.Publish(new WorldmapUpdateEvent());

                // Force update of the season leader board 
                NotificationSystem.Publish(new LeagueUpdateEvent());
                // result is set only after both update events have been published.
                result = true;
            }
        }

        p_listener(p_response, result);
    }

    // -------------------------------------------------------
    // World_map_get - Process and create world map
    public static void world_map_get(IDictionary p_response, Action<IDictionary, bool> p_listener)
    {
        // true only means the world_map key exists; ParseWorldMap does nothing if its value is not
        // a dictionary.
        if (p_response.Contains("world_map"))
        {
            ParseWorldMap(p_response);
            p_listener(p_response, true);
        }
        else
        {
            p_listener(p_response, false);
        }
    }

    public static void ParseWorldMap(IDictionary p_response)
    {
        // A world_map value that is not a dictionary leaves all state untouched and publishes no
        // event.
        IDictionary worldMapResponse = p_response["world_map"] as IDictionary;
        if (worldMapResponse != null)
        {
            BattleReward battleRewardHint = new BattleReward(worldMapResponse["battle_reward"] as IDictionary);

			int currentCampaignStageIndex = int.Parse(worldMapResponse["current_campaign_stage_index"].ToString());
            Session.CampaignBattleTax = new Price(worldMapResponse["battle_tax"] as IDictionary);

            // If no campaign stage matches the index, the reward hint is not applied.
            Session.CampaignCurrent = CampaignStage.CampaignStageForIndex(currentCampaignStageIndex);
            if (Session.CampaignCurrent != null)
            {
                Session.CampaignCurrent.SetReward(battleRewardHint);
            }

			// Both stage lists are cleared first, so this response replaces them rather than
			// adding to them.
			StagesContainer.PVPStages.Clear();
			StagesContainer.PVEStages.Clear();

            // PVE stages are parsed before PVP stages, both through StagesContainer.AddNewBattle.
            ParsePVELocations(worldMapResponse);
            ParsePVPLocations(worldMapResponse);

			// Local data is loaded only after the server stages are in place, then saved back.
			StagesContainer.LoadLocalData();
			StagesContainer.SaveLocalData();

			// Force update of the worldmap
			NotificationSystem.Publish(new WorldmapUpdateEvent());
        }
    }

    // -------------------------------------------------------
    // Parse The List of Player Stages
    public static void ParsePVPLocations(IDictionary p_response)
    {
        if (p_response.Contains("pvp_locations"))
        {
            IList serverStages = p_response["pvp_locations"] as IList;

            for (int i = 0; i < serverStages.Count; i++)
            {
                IDictionary serverStagesDictionary = serverStages[i] as IDictionary;

                // Entries lacking any of these keys are skipped. battle_reward and battle_tax are
                // not required; a missing or non-dictionary value is passed on as null.
                if ((serverStagesDictionary.Contains("battle_plan_id")) &&
                    (serverStagesDictionary.Contains("player_name")) &&
                    (serverStagesDictionary.Contains("location_index")))
                {
                    int mapPOIIndex = int.Parse(serverStagesDictionary["location_index"].ToString());
                    // The direct string casts throw InvalidCastException for a non-string value,
                    // while a null value stays null.
                    string playerNick = (string)serverStagesDictionary["player_name"];
                    string battlePlanID = (string)serverStagesDictionary["battle_plan_id"];
                    BattleReward battleRewardHint = new BattleReward(serverStagesDictionary["battle_reward"] as IDictionary);
                    Price battleTaxHint = new Price(serverStagesDictionary["battle_tax"] as IDictionary);

                    PVPStage worldpoint = new PVPStage(mapPOIIndex, playerNick, battlePlanID, battleRewardHint, battleTaxHint);

                    StagesContainer.AddNewBattle(worldpoint);
                }
            }
        }
    }

    // -------------------------------------------------------
    // Parse The List of Computer Stages
    public static void ParsePVELocations(IDictionary p_response)
    {
        if (p_response.Contains("pve_locations"))
        {
            IList serverStages = p_response["pve_locations"] as IList;

            for (int i = 0; i < serverStages.Count; i++)
            {
                IDictionary serverStagesDictionary = serverStages[i] as IDictionary;

                // Entries lacking a name key or location index are skipped; the reward and tax are
                // handled as in ParsePVPLocations.
                if ((serverStagesDictionary.Contains("stage_name_key")) &&
                    (serverStagesDictionary.Contains("location_index")))
                {
                    int mapPOIIndex = int.Parse(serverStagesDictionary["location_index"].ToString());
                    string stageName = (string)serverStagesDictionary["stage_name_key"];
                    BattleReward battleRewardHint = new BattleReward(serverStagesDictionary["battle_reward"] as IDictionary);
                    Price battleTaxHint = new Price(serverStagesDictionary["battle_tax"] as IDictionary);

                    PVEStage stageTime = new PVEStage(mapPOIIndex, stageName, battleRewardHint, battleTaxHint);

                    StagesContainer.AddNewBattle(stageTime);
                }
            }
        }
    }

    /// <summary>
    /// Reads the stage lists from the response root rather than from world_map, does not clear
    /// existing stages, and always reports true.
    /// </summary>
    public static void world_map_refresh(IDictionary p_response, Action<IDictionary, bool> p_listener)
    {
        ParsePVELocations(p_response);
        ParsePVPLocations(p_response);

        // Force update of the worldmap
        NotificationSystem.Publish(new WorldmapUpdateEvent());

        p_listener(p_response, true);
    }
}
