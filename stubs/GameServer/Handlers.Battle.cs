// Stand-in for the game's server: request events of the world map, battles, league and replays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameState
    {
        #region world map
        private JsonObject CampaignStage(int index)
        {
            List<JsonObject> stages = J.Objs(WorldMap["campaign"]).ToList();
            return stages.FirstOrDefault(s => J.Int(s["index"]) == index) ?? stages.Last();
        }

        /// <summary>
        /// Every battle plan of the other players (seed players first, then other accounts), with
        /// its owner's id and nick.
        /// </summary>
        private IEnumerable<(JsonObject plan, string ownerId, string ownerNick)> OtherPlans(Account a)
        {
            foreach (JsonObject player in J.Objs(_seed["players"]))
            {
                foreach (JsonObject plan in J.Objs(player["battle_plans"])) yield return (plan, J.Str(player["id"]), J.Str(player["nick"]));
            }
            foreach (Account other in _accounts.Where(o => o != a))
            {
                foreach (JsonObject plan in J.Objs(other.D["battle_plans"])) yield return (plan, other.Id, other.Nick);
            }
        }

        /// <summary>
        /// The PVP slots of the map, filled in order with the other players' plans that have squads.
        /// </summary>
        private JsonArray PvpLocations(Account a)
        {
            var locations = new JsonArray();
            var plans = OtherPlans(a).Where(p => J.Objs(p.plan["squads"]).Any()).ToList();
            List<JsonObject> slots = J.Objs(WorldMap["pvp_slots"]).ToList();
            for (int i = 0; i < slots.Count && i < plans.Count; i++)
            {
                var location = (JsonObject)slots[i].DeepClone();
                location["battle_plan_id"] = J.Str(plans[i].plan["id"]);
                location["player_name"] = plans[i].ownerNick;
                locations.Add(location);
            }
            return locations;
        }

        private JsonObject WorldMapOf(Account a)
        {
            int index = J.Int(a.D["current_campaign_stage_index"]);
            JsonObject stage = CampaignStage(index);
            return new JsonObject
            {
                ["current_campaign_stage_index"] = index,
                ["battle_reward"] = J.Copy(stage["battle_reward"]),
                ["battle_tax"] = J.Copy(stage["battle_tax"]),
                ["pve_locations"] = J.Copy(WorldMap["pve_locations"]),
                ["pvp_locations"] = PvpLocations(a)
            };
        }

        [Event]
        private JsonObject world_map_get(Call c, JsonObject body)
        {
            c.Account.D["pending_pve"] = new JsonArray();
            c.Account.D["pending_pvp"] = new JsonArray();
            return new JsonObject { ["world_map"] = WorldMapOf(c.Account) };
        }

        /// <summary>
        /// The locations that came back since the last map (raids won), which the client adds.
        /// </summary>
        [Event]
        private JsonObject world_map_refresh(Call c, JsonObject body)
        {
            var answer = new JsonObject { ["pve_locations"] = c.Account.D["pending_pve"].DeepClone(), ["pvp_locations"] = c.Account.D["pending_pvp"].DeepClone() };
            c.Account.D["pending_pve"] = new JsonArray();
            c.Account.D["pending_pvp"] = new JsonArray();
            return answer;
        }
        #endregion

        #region battle start
        private JsonObject Outpost(JsonObject body)
        {
            JsonObject outpost = J.Objs(_outposts).FirstOrDefault(o => J.Str(o["name_key"]) == J.Str(body["outpost_name_key"]));
            if (outpost == null) throw new ApiError(400, "unknown outpost");
            return outpost;
        }

        /// <summary>
        /// Takes the battle tax and opens a game; its replay goes to upload_url.
        /// </summary>
        private JsonObject StartGame(Call c, string type, JsonObject reward, JsonNode tax, int controlPoints, JsonObject body, JsonObject game)
        {
            Pay(c.Account, tax as JsonObject, J.Bool(body["complete_with_premium"]));
            string id = NewId();
            game["account"] = c.Account.Id;
            game["type"] = type;
            game["reward"] = J.Copy(reward);
            game["control_points"] = Math.Max(1, controlPoints);
            game["started_at"] = c.Now;
            _games[id] = game;
            return new JsonObject { ["game_id"] = id, ["upload_url"] = c.BaseUrl + "/uploads/" + id, ["upload_file_name"] = id + ".replay" };
        }

        private int ControlPoints(JsonObject holder)
        {
            return J.Int(holder?["control_points"], J.Int(_seed["control_points"], 3));
        }

        [Event]
        private JsonObject campaign_start_battle(Call c, JsonObject body)
        {
            JsonObject stage = CampaignStage(J.Int(body["stage_index"]));
            return StartGame(c, "campaign", stage["battle_reward"] as JsonObject, stage["battle_tax"], ControlPoints(stage), body,
                new JsonObject { ["stage_index"] = J.Int(stage["index"]) });
        }

        [Event]
        private JsonObject raid_pve_start_battle(Call c, JsonObject body)
        {
            JsonObject location = J.Objs(WorldMap["pve_locations"]).FirstOrDefault(l => J.Str(l["stage_name_key"]) == J.Str(body["stage_name_key"]));
            if (location == null) throw new ApiError(400, "unknown stage");
            return StartGame(c, "raid_pve", location["battle_reward"] as JsonObject, location["battle_tax"], ControlPoints(location), body,
                new JsonObject { ["location"] = location.DeepClone() });
        }

        [Event]
        private JsonObject raid_pvp_start_battle(Call c, JsonObject body)
        {
            string planId = J.Str(body["battle_plan_id"]);
            var found = OtherPlans(c.Account).FirstOrDefault(p => J.Str(p.plan["id"]) == planId);
            JsonObject location = J.Objs(PvpLocations(c.Account)).FirstOrDefault(l => J.Str(l["battle_plan_id"]) == planId);
            if (found.plan == null || location == null) throw new ApiError(400, "unknown battle plan");
            JsonObject answer = StartGame(c, "raid_pvp", location["battle_reward"] as JsonObject, location["battle_tax"], ControlPoints(location), body,
                new JsonObject { ["location"] = location.DeepClone(), ["passive"] = found.ownerId, ["plan_index"] = J.Int(found.plan["index"]), ["map_name_key"] = J.Str(found.plan["outpost_name_key"]) });
            answer["battle_plan"] = found.plan.DeepClone();
            answer["owner"] = found.ownerNick;
            return answer;
        }

        [Event]
        private JsonObject conquest_pve_start_battle(Call c, JsonObject body)
        {
            JsonObject outpost = Outpost(body);
            JsonObject answer = StartGame(c, "conquest_pve", Content["conquest_reward"]["conquest:pve"] as JsonObject, League["battle_tax"], ControlPoints(outpost), body,
                new JsonObject { ["outpost"] = J.Str(outpost["name_key"]) });
            answer["pve_plan_name_key"] = J.Str(outpost["pve_plan_name_key"]);
            return answer;
        }

        /// <summary>
        /// Attacks the plan its holder keeps for the outpost (or the holder's first plan).
        /// </summary>
        [Event]
        private JsonObject conquest_pvp_start_battle(Call c, JsonObject body)
        {
            JsonObject outpost = Outpost(body);
            string owner = J.Str(outpost["owner"]);
            List<JsonObject> plans = J.Objs(SeedPlayer(owner)?["battle_plans"] ?? AccountById(owner)?.D["battle_plans"]).ToList();
            JsonObject plan = plans.FirstOrDefault(p => J.Str(p["outpost_name_key"]) == J.Str(outpost["name_key"])) ?? plans.FirstOrDefault();
            if (owner == null || owner == c.Account.Id || plan == null) throw new ApiError(400, "no player holds this outpost");
            JsonObject answer = StartGame(c, "conquest_pvp", Content["conquest_reward"]["conquest:pvp"] as JsonObject, League["battle_tax"], ControlPoints(outpost), body,
                new JsonObject { ["outpost"] = J.Str(outpost["name_key"]), ["passive"] = owner, ["plan_index"] = J.Int(plan["index"]), ["map_name_key"] = J.Str(outpost["name_key"]) });
            answer["battle_plan"] = plan.DeepClone();
            answer["owner"] = J.Str(outpost["owner_nick"]);
            return answer;
        }
        #endregion

        #region battle result
        /// <summary>
        /// The reward tier for the share of control points secured (the client's bands).
        /// </summary>
        private static JsonObject Tier(JsonObject reward, float share)
        {
            string tier = share == 0 ? "epic_defeat" : share < 0.3 ? "total_defeat" : share < 0.5 ? "defeat"
                : share < 0.7 ? "victory" : share < 1.0f ? "good_victory" : "perfect_victory";
            return reward?[tier] as JsonObject ?? reward?["total_defeat"] as JsonObject ?? new JsonObject();
        }

        /// <summary>
        /// Closes the game: pays the reward tier of the control points secured (league points go to
        /// the league score), takes the casualties off the troops, and on a victory (half the
        /// control points or more) moves the campaign on, brings a raided location back for the
        /// next refresh, or hands the outpost over with a defence plan for it. A PVP game takes the
        /// money paid (the loot) from its defender's account and leaves a replay to the defender.
        /// </summary>
        private JsonObject Result(Call c, string type, JsonObject body)
        {
            string id = J.Str(body["game_id"]);
            if (id == null || !_games.TryGetValue(id, out JsonObject game) || J.Str(game["account"]) != c.Account.Id || J.Str(game["type"]) != type)
            {
                throw new ApiError(400, "unknown game");
            }
            _games.Remove(id);
            Account a = c.Account;

            float share = (float)J.Int(body["control_points_secured"]) / J.Int(game["control_points"]);
            bool win = share >= 0.5f;
            JsonObject tier = Tier(game["reward"] as JsonObject, share);
            AddMoney(a, tier);
            JsonObject league = (JsonObject)a.D["league"];
            league["score"] = Math.Max(0, J.Int(league["score"]) + J.Int(tier["league_points"]));

            foreach (JsonObject casualty in J.Objs(body["casualties"]))
            {
                JsonObject troop = Unit(a, "troops", J.Str(casualty["unit_name_key"]), false);
                if (troop != null) troop["quantity"] = Math.Max(0, J.Int(troop["quantity"]) - J.Int(casualty["quantity"]));
            }

            if (win && type == "campaign" && J.Int(game["stage_index"]) == J.Int(a.D["current_campaign_stage_index"]))
            {
                CampaignWon(a, CampaignStage(J.Int(game["stage_index"])));
            }
            if (win && (type == "raid_pve" || type == "raid_pvp"))
            {
                a.List(type == "raid_pve" ? "pending_pve" : "pending_pvp").Add(game["location"].DeepClone());
            }
            if (win && (type == "conquest_pve" || type == "conquest_pvp"))
            {
                JsonObject outpost = J.Objs(_outposts).First(o => J.Str(o["name_key"]) == J.Str(game["outpost"]));
                outpost["owner"] = a.Id;
                outpost["owner_nick"] = a.Nick;
                outpost["captured_at"] = c.Now;
                outpost["last_harvest_at"] = c.Now;
                outpost["protected_until"] = c.Now + J.Int(_seed["outpost_protection_seconds"]);
                if (!J.Objs(a.D["battle_plans"]).Any(p => J.Str(p["outpost_name_key"]) == J.Str(outpost["name_key"])))
                {
                    a.List("battle_plans").Add(new JsonObject { ["id"] = NewId(), ["index"] = 0, ["outpost_name_key"] = J.Str(outpost["name_key"]),
                        ["owner"] = a.Nick, ["modifiers"] = new JsonObject(), ["squads"] = new JsonArray() });
                }
            }
            var loot = new JsonObject();
            foreach (string currency in Currencies.Where(tier.ContainsKey)) loot[currency] = J.Int(tier[currency]);
            Account defender = AccountById(J.Str(game["passive"]));
            if (defender != null)
            {
                foreach (var taken in loot) defender.Money[taken.Key] = Math.Max(0, J.Int(defender.Money[taken.Key]) - J.Int(taken.Value));
            }
            if (game["passive"] != null && !J.Bool(body["no_replay"]))
            {
                _replays.Add(new JsonObject
                {
                    ["id"] = id,
                    ["passive"] = J.Str(game["passive"]),
                    ["battle_plan_index"] = J.Int(game["plan_index"]),
                    ["map_name_key"] = J.Str(game["map_name_key"]),
                    ["created_at"] = c.Now,
                    ["passive_user_is_victorious"] = !win,
                    ["active_user"] = a.Nick,
                    ["url"] = c.BaseUrl + "/uploads/" + id,
                    ["passive_user_loot"] = loot,
                    ["passive_user_auto_harvest"] = new JsonObject(),
                    ["passive_user_league_points"] = 0,
                    ["game_type"] = type == "conquest_pvp" ? "conquest:pvp" : "raid:pvp"
                });
            }
            Settle(a, c.Now);
            return new JsonObject { ["battle_reward"] = new JsonObject(), ["active_user_league_points"] = J.Int(league["score"]) };
        }

        /// <summary>
        /// The next campaign stage, the stage's master lock level and its unlocks.
        /// </summary>
        private void CampaignWon(Account a, JsonObject stage)
        {
            a.D["current_campaign_stage_index"] = J.Int(stage["index"]) + 1;
            if (J.Int(stage["master_lock_level"]) > 0) a.User["master_lock_level"] = J.Int(stage["master_lock_level"]);
            JsonObject unlock = stage["unlock"] as JsonObject;
            if (unlock == null) return;
            JsonObject unlocked = (JsonObject)a.User["unlocked"];
            foreach (string key in new[] { "units", "features", "buildings" })
            {
                foreach (JsonNode item in unlock[key] as JsonArray ?? new JsonArray())
                {
                    JsonArray list = (JsonArray)unlocked[key];
                    if (!list.Any(n => J.Str(n) == J.Str(item))) list.Add(J.Str(item));
                }
            }
            foreach (JsonNode hero in unlock["heroes"] as JsonArray ?? new JsonArray())
            {
                AddHero(a, J.Str(hero), 1);
                JsonArray units = (JsonArray)unlocked["units"];
                if (!units.Any(n => J.Str(n) == J.Str(hero))) units.Add(J.Str(hero));
            }
            unlocked["turtles"] = J.Int(unlocked["turtles"]) + J.Int(unlock["turtles"]);
        }

        [Event] private JsonObject campaign_battle_result(Call c, JsonObject body) { return Result(c, "campaign", body); }
        [Event] private JsonObject raid_pve_battle_result(Call c, JsonObject body) { return Result(c, "raid_pve", body); }
        [Event] private JsonObject raid_pvp_battle_result(Call c, JsonObject body) { return Result(c, "raid_pvp", body); }
        [Event] private JsonObject conquest_pve_battle_result(Call c, JsonObject body) { return Result(c, "conquest_pve", body); }
        [Event] private JsonObject conquest_pvp_battle_result(Call c, JsonObject body) { return Result(c, "conquest_pvp", body); }
        #endregion

        #region league
        /// <summary>
        /// The seed's leaderboard and the accounts of the league, best score first.
        /// </summary>
        private JsonArray Leaderboard(string leagueName)
        {
            var entries = J.Objs(League["leaderboard"]).Select(e => (nick: J.Str(e["nick"]), score: J.Int(e["score"]))).ToList();
            foreach (Account a in _accounts.Where(a => J.Str(a.D["league"]["name_key"]) == leagueName))
            {
                entries.Add((a.Nick, J.Int(a.D["league"]["score"])));
            }
            var board = new JsonArray();
            foreach (var entry in entries.OrderByDescending(e => e.score)) board.Add(new JsonObject { ["nick"] = entry.nick, ["score"] = entry.score });
            return board;
        }

        [Event]
        private JsonObject league_get(Call c, JsonObject body)
        {
            JsonObject league = (JsonObject)c.Account.D["league"];
            var outposts = new JsonArray();
            foreach (JsonObject outpost in J.Objs(_outposts))
            {
                // A conquest game on the outpost is open for its battle's time at most.
                JsonObject attack = _games.Values.FirstOrDefault(g => J.Str(g["outpost"]) == J.Str(outpost["name_key"])
                    && J.Long(g["started_at"]) + J.Int(_seed["conquest_battle_seconds"]) > c.Now);
                outposts.Add(new JsonObject
                {
                    ["name_key"] = J.Str(outpost["name_key"]),
                    ["controlled_by_me"] = J.Str(outpost["owner"]) == c.Account.Id,
                    ["user_nick"] = J.Str(outpost["owner_nick"]),
                    ["attacked_by"] = attack != null ? AccountById(J.Str(attack["account"])).Nick : null,
                    ["cannot_attack_until"] = attack != null ? J.Long(attack["started_at"]) + J.Int(_seed["conquest_battle_seconds"]) : null,
                    ["protected_until"] = J.Copy(outpost["protected_until"]),
                    ["captured_at"] = J.Copy(outpost["captured_at"]),
                    ["last_harvest_at"] = J.Copy(outpost["last_harvest_at"])
                });
            }
            return new JsonObject
            {
                ["league"] = new JsonObject
                {
                    ["name_key"] = J.Str(league["name_key"]),
                    ["end_at"] = J.Long(league["end_at"]),
                    ["channel_url"] = J.Copy(League["channel_url"]),
                    ["battle_tax"] = J.Copy(League["battle_tax"]),
                    ["leaderboard"] = Leaderboard(J.Str(league["name_key"])),
                    ["outposts"] = outposts
                }
            };
        }

        /// <summary>
        /// Once the account's season is over: its result (rank, trophies, league change by the
        /// league content's min_trophies, the top or other reward paid), a new season, and a
        /// league_end event in the log. Before that: {} (no season_result).
        /// </summary>
        [Event]
        private JsonObject league_status(Call c, JsonObject body)
        {
            Account a = c.Account;
            JsonObject league = (JsonObject)a.D["league"];
            if (J.Long(league["end_at"]) > c.Now)
            {
                return new JsonObject();
            }

            string previous = J.Str(league["name_key"]);
            int score = J.Int(league["score"]);
            JsonArray board = Leaderboard(previous);
            int rank = 1 + board.TakeWhile(e => J.Str(e["nick"]) != a.Nick).Count();
            int trophies = J.Int(a.User["trophies"]) + score;

            List<JsonObject> leagues = J.Objs(Content["league"]["data"]).OrderBy(l => J.Int(l["min_trophies"])).ToList();
            JsonObject previousData = leagues.FirstOrDefault(l => J.Str(l["name_key"]) == previous);
            // A season without a point above the first league drops the trophies to the league below.
            int index = leagues.IndexOf(previousData);
            bool absent = score == 0 && index > 0;
            if (absent) trophies = Math.Min(trophies, J.Int(leagues[index - 1]["min_trophies"]));
            JsonObject nextData = leagues.LastOrDefault(l => J.Int(l["min_trophies"]) <= trophies) ?? previousData;
            int topSize = previousData == null ? 0 : Math.Min(J.Int(previousData["top_size_max"], int.MaxValue),
                Math.Max(1, (int)Math.Ceiling(board.Count * J.Num(previousData["top_size_factor"]))));
            JsonObject reward = (previousData?[rank <= topSize ? "top_reward" : "other_reward"] as JsonObject) ?? new JsonObject();
            AddMoney(a, reward);

            string next = J.Str(nextData?["name_key"]) ?? previous;
            long end = c.Now + J.Int(_seed["season_seconds"]);
            var result = new JsonObject
            {
                ["new_league_name_key"] = next,
                ["new_season_end_at"] = end,
                ["previous_league_name_key"] = previous,
                ["promotion"] = leagues.IndexOf(nextData) > leagues.IndexOf(previousData),
                ["demotion"] = leagues.IndexOf(nextData) < leagues.IndexOf(previousData),
                ["demoted_for_absence"] = absent,
                ["rank"] = rank,
                ["score"] = score,
                ["trophies"] = trophies,
                ["trophy_bonus"] = 0,
                ["previous_season_reward"] = reward.DeepClone(),
                ["previous_season_score"] = score,
                ["unharvested_money"] = new JsonObject(),
                ["leaderboard"] = board
            };
            a.User["trophies"] = trophies;
            a.D["league"] = new JsonObject { ["name_key"] = next, ["end_at"] = end, ["score"] = 0 };
            a.List("events").Add(new JsonObject { ["event_type"] = "league_end", ["updated_at"] = c.Now, ["data"] = new JsonObject { ["season_result"] = result.DeepClone() } });
            return new JsonObject { ["season_result"] = result };
        }

        /// <summary>
        /// Harvests the mine of an outpost the account holds (417 when it does not).
        /// </summary>
        [Event]
        private JsonObject mines_league_harvest(Call c, JsonObject body)
        {
            JsonObject outpost = Outpost(body);
            if (J.Str(outpost["owner"]) != c.Account.Id) throw new ApiError(417, "outpost not held");
            JsonObject mine = (JsonObject)outpost["mine"];
            string currency = Currency(mine["resource_type"]);
            int harvested = Harvest(c, currency, Row("mines", new JsonObject { ["resource_type"] = currency }, J.Int(mine["level"], 1)), outpost);
            return new JsonObject { ["harvested"] = harvested };
        }
        /// <summary>
        /// Test seeding: ends the account's season now with this score.
        /// </summary>
        public void EndSeason(string accountId, int score)
        {
            JsonObject league = (JsonObject)AccountById(accountId).D["league"];
            league["score"] = score;
            league["end_at"] = Timestamp();
        }

        /// <summary>
        /// Test seeding: the account took the outpost heldSeconds ago (shield over, mine untouched since).
        /// </summary>
        public void GiveOutpost(string accountId, string nameKey, int heldSeconds)
        {
            Account a = AccountById(accountId);
            JsonObject outpost = Outpost(new JsonObject { ["outpost_name_key"] = nameKey });
            outpost["owner"] = a.Id;
            outpost["owner_nick"] = a.Nick;
            outpost["captured_at"] = Timestamp() - heldSeconds;
            outpost["last_harvest_at"] = Timestamp() - heldSeconds;
            outpost["protected_until"] = null;
        }
        #endregion

        #region replays and event log
        /// <summary>
        /// Test seeding: a replay (list entry shape) of a battle the account defended.
        /// </summary>
        public void AddReplay(string accountId, JsonObject replay)
        {
            replay["passive"] = accountId;
            _replays.Add(replay);
        }

        private IEnumerable<JsonObject> ReplaysOf(Account a)
        {
            return J.Objs(_replays).Where(r => J.Str(r["passive"]) == a.Id);
        }

        private static JsonArray ReplayList(IEnumerable<JsonObject> items)
        {
            var array = new JsonArray();
            foreach (JsonObject item in items)
            {
                var copy = (JsonObject)item.DeepClone();
                copy.Remove("passive");
                array.Add(copy);
            }
            return array;
        }

        [Event]
        private JsonObject replays_status(Call c, JsonObject body)
        {
            var times = ReplaysOf(c.Account).Select(r => J.Long(r["created_at"])).ToList();
            return new JsonObject { ["last_replay_at"] = times.Count > 0 ? times.Max() : (long?)null };
        }

        [Event]
        private JsonObject replays_get(Call c, JsonObject body)
        {
            return new JsonObject { ["replays"] = ReplayList(ReplaysOf(c.Account)) };
        }

        [Event]
        private JsonObject replays_outpost_get(Call c, JsonObject body)
        {
            string outpost = J.Str(body["outpost_name_key"]);
            return new JsonObject { ["replays"] = ReplayList(ReplaysOf(c.Account).Where(r => J.Str(r["map_name_key"]) == outpost)) };
        }

        [Event]
        private JsonObject event_log_get(Call c, JsonObject body)
        {
            return new JsonObject { ["events"] = c.Account.D["events"].DeepClone() };
        }
        #endregion
    }
}
