// Stand-in for the game's server: request events of the camp (storages, mines, camps, training
// ground, troops, heroes, active army, battle plans).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameState
    {
        #region storages, mines, camps, training ground
        private static JsonObject ByIndex(Account a, string list, JsonObject body)
        {
            string currency = Currency(body["resource_type"]);
            int index = J.Int(body["index"]);
            JsonObject building = J.Objs(a.D[list]).FirstOrDefault(b => J.Str(b["resource_type"]) == currency && J.Int(b["index"]) == index);
            if (building == null) throw new ApiError(400, "no such building");
            return building;
        }

        private static JsonObject Camp(Account a, JsonObject body)
        {
            JsonObject camp = J.Objs(a.D["camps"]).FirstOrDefault(b => J.Str(b["name_key"]) == J.Str(body["name_key"]));
            if (camp == null) throw new ApiError(400, "no such camp");
            return camp;
        }

        /// <summary>
        /// A new building at level 1, for the level 1 price.
        /// </summary>
        private JsonObject Buy(Call c, string kind, JsonObject building, JsonObject body)
        {
            JsonObject first = Rows(kind, building).FirstOrDefault(r => J.Int(r["level"]) == 1);
            if (first == null) throw new ApiError(400, "no such building");
            Pay(c.Account, first["build_cost"] as JsonObject, J.Bool(body["complete_with_premium"]));
            building["level"] = 1;
            building["next_level_at"] = null;
            c.Account.List(kind).Add(building);
            return first;
        }

        private JsonObject ResourceBuilding(Call c, string kind, JsonObject body)
        {
            var building = new JsonObject { ["resource_type"] = Currency(body["resource_type"]), ["index"] = J.Int(body["index"]) };
            if (J.Objs(c.Account.D[kind]).Any(b => J.Str(b["resource_type"]) == J.Str(building["resource_type"]) && J.Int(b["index"]) == J.Int(building["index"])))
            {
                throw new ApiError(400, "building already there");
            }
            return building;
        }

        [Event] private JsonObject storages_get(Call c, JsonObject body) { return new JsonObject { ["storages"] = J.Copy(c.Account.D["storages"]) }; }
        [Event] private JsonObject storages_upgrade(Call c, JsonObject body) { Upgrade(c, "storages", ByIndex(c.Account, "storages", body), body); return new JsonObject(); }
        [Event] private JsonObject storages_accelerate(Call c, JsonObject body) { Accelerate(c, "storages", ByIndex(c.Account, "storages", body)); return new JsonObject(); }
        [Event] private JsonObject storages_buy(Call c, JsonObject body) { Buy(c, "storages", ResourceBuilding(c, "storages", body), body); return new JsonObject(); }

        [Event] private JsonObject mines_get(Call c, JsonObject body) { return new JsonObject { ["mines"] = J.Copy(c.Account.D["mines"]) }; }
        [Event] private JsonObject mines_upgrade(Call c, JsonObject body) { Upgrade(c, "mines", ByIndex(c.Account, "mines", body), body); return new JsonObject(); }
        [Event] private JsonObject mines_accelerate(Call c, JsonObject body) { Accelerate(c, "mines", ByIndex(c.Account, "mines", body)); return new JsonObject(); }

        [Event]
        private JsonObject mines_buy(Call c, JsonObject body)
        {
            JsonObject mine = ResourceBuilding(c, "mines", body);
            Buy(c, "mines", mine, body);
            mine["last_harvest_at"] = c.Now;
            return new JsonObject();
        }

        /// <summary>
        /// Pays what the mine produced since last_harvest_at (production_rate an hour, at most
        /// max_hold), as far as the bank has room; what stays in the mine moves last_harvest_at back.
        /// </summary>
        [Event]
        private JsonObject mines_harvest(Call c, JsonObject body)
        {
            JsonObject mine = ByIndex(c.Account, "mines", body);
            JsonObject row = Row("mines", mine, J.Int(mine["level"]));
            int harvested = Harvest(c, J.Str(mine["resource_type"]), row, mine);
            return new JsonObject { ["harvested"] = harvested };
        }

        private int Harvest(Call c, string currency, JsonObject row, JsonObject holder)
        {
            if (row == null) throw new ApiError(400, "no mine data");
            int rate = Math.Max(1, J.Int(row["production_rate"]));
            long last = holder["last_harvest_at"] != null ? J.Long(holder["last_harvest_at"]) : c.Now;
            int produced = (int)Math.Clamp((c.Now - last) * rate / 3600, 0, J.Int(row["max_hold"]));
            int room = Math.Max(0, BankMax(c.Account, currency) - Get(c.Account.Money, currency));
            int harvested = Math.Min(produced, room);
            c.Account.Money[currency] = Get(c.Account.Money, currency) + harvested;
            holder["last_harvest_at"] = c.Now - (long)((produced - harvested) * 3600f / rate);
            return harvested;
        }

        [Event] private JsonObject camps_get(Call c, JsonObject body) { return new JsonObject { ["camps"] = J.Copy(c.Account.D["camps"]) }; }
        [Event] private JsonObject camps_upgrade(Call c, JsonObject body) { Upgrade(c, "camps", Camp(c.Account, body), body); return new JsonObject(); }
        [Event] private JsonObject camps_accelerate(Call c, JsonObject body) { Accelerate(c, "camps", Camp(c.Account, body)); return new JsonObject(); }

        /// <summary>
        /// A new camp at level 1, its troops full (as the client fills them).
        /// </summary>
        [Event]
        private JsonObject camps_buy(Call c, JsonObject body)
        {
            string nameKey = J.Str(body["name_key"]);
            if (J.Objs(c.Account.D["camps"]).Any(b => J.Str(b["name_key"]) == nameKey))
            {
                throw new ApiError(400, "camp already there");
            }
            JsonObject row = Buy(c, "camps", new JsonObject { ["name_key"] = nameKey }, body);
            JsonObject troop = Unit(c.Account, "troops", J.Str(row["unit_name_key"]), true);
            troop["quantity"] = Math.Max(J.Int(troop["quantity"]), J.Int(row["max_population"]));
            return new JsonObject();
        }

        [Event]
        private JsonObject hero_tent_get(Call c, JsonObject body)
        {
            return new JsonObject { ["training_ground"] = J.Copy(c.Account.D["training_ground"]) };
        }

        [Event] private JsonObject hero_tent_upgrade(Call c, JsonObject body) { Upgrade(c, "hero_tent", (JsonObject)c.Account.D["training_ground"], body); return new JsonObject(); }
        [Event] private JsonObject hero_tent_accelerate(Call c, JsonObject body) { Accelerate(c, "hero_tent", (JsonObject)c.Account.D["training_ground"]); return new JsonObject(); }
        #endregion

        #region troops and heroes
        [Event] private JsonObject troops_get(Call c, JsonObject body) { return new JsonObject { ["troops"] = J.Copy(c.Account.D["troops"]) }; }
        [Event] private JsonObject heroes_get(Call c, JsonObject body) { return new JsonObject { ["heroes"] = J.Copy(c.Account.D["heroes"]) }; }

        private void AddHero(Account a, string nameKey, int quantity)
        {
            JsonObject hero = Unit(a, "heroes", nameKey, true);
            hero["quantity"] = J.Int(hero["quantity"]) + quantity;
            JsonArray evolutions = (JsonArray)hero["evolutions"];
            if (evolutions.Count == 0)
            {
                evolutions.Add(new JsonObject { ["name_key"] = J.Str(_seed["first_hero_evolution"]), ["completed_at"] = 0 });
            }
        }

        /// <summary>
        /// Buys heroes at the unit content's build cost; answers the money, which its parser needs.
        /// </summary>
        [Event]
        private JsonObject heroes_buy(Call c, JsonObject body)
        {
            string nameKey = J.Str(body["name_key"]);
            int quantity = Math.Max(1, J.Int(body["quantity"], 1));
            JsonObject price = UnitPrice(nameKey);
            if (price == null) throw new ApiError(400, "unknown hero");
            if (J.Int(Unit(c.Account, "heroes", nameKey, false)?["quantity"]) > 0) throw new ApiError(400, "hero already owned");
            var total = new JsonObject();
            foreach (var pair in price) total[pair.Key] = J.Int(pair.Value) * quantity;
            Pay(c.Account, total, J.Bool(body["complete_with_premium"]));
            AddHero(c.Account, nameKey, quantity);
            return new JsonObject { ["money"] = J.Copy(c.Account.Money) };
        }

        /// <summary>
        /// Starts an evolution of a hero or troop: pays its price, it completes build_time later.
        /// </summary>
        private JsonObject Evolve(Call c, string list, string unitKey, JsonObject body)
        {
            JsonObject row = Evolution(body);
            JsonObject unit = Unit(c.Account, list, J.Str(body[unitKey]), list == "troops");
            if (unit == null) throw new ApiError(400, "no such unit");
            // One evolution trains at a time, heroes and troops together.
            if (new[] { "heroes", "troops" }.SelectMany(l => J.Objs(c.Account.D[l])).SelectMany(u => J.Objs(u["evolutions"])).Any(e => J.Long(e["completed_at"]) > c.Now))
            {
                throw new ApiError(400, "another evolution is training");
            }
            Pay(c.Account, row["build_cost"] as JsonObject, J.Bool(body["complete_with_premium"]));
            ((JsonArray)unit["evolutions"]).Add(new JsonObject { ["name_key"] = J.Str(row["name_key"]), ["completed_at"] = c.Now + J.Int(row["build_time"]) });
            return new JsonObject();
        }

        /// <summary>
        /// Ends a running evolution now, for the premium price of the time left.
        /// </summary>
        private JsonObject AccelerateEvolution(Call c, string list, string unitKey, JsonObject body)
        {
            JsonObject row = Evolution(body);
            JsonObject unit = Unit(c.Account, list, J.Str(body[unitKey]), false);
            JsonObject evolution = unit == null ? null : J.Objs(unit["evolutions"]).FirstOrDefault(e => J.Str(e["name_key"]) == J.Str(row["name_key"]) && J.Long(e["completed_at"]) > c.Now);
            if (evolution == null) throw new ApiError(400, "nothing to accelerate");
            PayPremium(c.Account, PremiumForTime(J.Long(evolution["completed_at"]) - c.Now, J.Int(row["build_time"])));
            evolution["completed_at"] = c.Now;
            return new JsonObject();
        }

        private JsonObject Evolution(JsonObject body)
        {
            JsonObject row = J.Objs(Tables["evolutions"]).FirstOrDefault(e => J.Str(e["name_key"]) == J.Str(body["evolution_name_key"]));
            if (row == null) throw new ApiError(400, "unknown evolution");
            return row;
        }

        [Event] private JsonObject heroes_upgrade(Call c, JsonObject body) { return Evolve(c, "heroes", "hero_name_key", body); }
        [Event] private JsonObject troops_upgrade(Call c, JsonObject body) { return Evolve(c, "troops", "troop_name_key", body); }
        [Event] private JsonObject heroes_accelerate(Call c, JsonObject body) { return AccelerateEvolution(c, "heroes", "hero_name_key", body); }
        [Event] private JsonObject troops_accelerate(Call c, JsonObject body) { return AccelerateEvolution(c, "troops", "troop_name_key", body); }
        #endregion

        #region army and battle plans
        [Event]
        private JsonObject army_get(Call c, JsonObject body)
        {
            return new JsonObject { ["army"] = J.Copy(c.Account.D["army"]) };
        }

        [Event]
        private JsonObject army_update(Call c, JsonObject body)
        {
            c.Account.D["army"] = body.DeepClone();
            return new JsonObject();
        }

        /// <summary>
        /// Fills the troops the client lists, for the refill price it computed.
        /// </summary>
        [Event]
        private JsonObject army_refill(Call c, JsonObject body)
        {
            PayPremium(c.Account, J.Int(body["refill_price"]));
            foreach (JsonObject entry in J.Objs(body["units"]))
            {
                JsonObject troop = Unit(c.Account, "troops", J.Str(entry["unit_name_key"]), true);
                troop["quantity"] = J.Int(troop["quantity"]) + J.Int(entry["quantity"]);
            }
            Settle(c.Account, c.Now);
            return new JsonObject();
        }

        [Event]
        private JsonObject user_battleplans_get(Call c, JsonObject body)
        {
            return new JsonObject { ["battle_plans"] = J.Copy(c.Account.D["battle_plans"]) };
        }

        [Event]
        private JsonObject user_battleplans_new(Call c, JsonObject body)
        {
            var plan = (JsonObject)body.DeepClone();
            plan["id"] = NewId();
            plan["owner"] = c.Account.Nick;
            c.Account.List("battle_plans").Add(plan);
            return new JsonObject { ["battle_plan_id"] = J.Str(plan["id"]) };
        }

        [Event]
        private JsonObject user_battleplans_update(Call c, JsonObject body)
        {
            JsonArray plans = c.Account.List("battle_plans");
            JsonObject old = J.Objs(plans).FirstOrDefault(p => J.Str(p["id"]) == J.Str(body["id"]));
            if (old == null) throw new ApiError(400, "no such battle plan");
            var plan = (JsonObject)body.DeepClone();
            plan["owner"] = c.Account.Nick;
            plans[plans.IndexOf(old)] = plan;
            return new JsonObject();
        }

        [Event]
        private JsonObject user_battleplans_delete(Call c, JsonObject body)
        {
            JsonArray plans = c.Account.List("battle_plans");
            JsonObject old = J.Objs(plans).FirstOrDefault(p => J.Str(p["id"]) == J.Str(body["id"]));
            if (old == null) throw new ApiError(400, "no such battle plan");
            plans.Remove(old);
            return new JsonObject();
        }
        #endregion
    }
}
