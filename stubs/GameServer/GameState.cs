// Stand-in for the game's server: the state it keeps in memory (accounts, outposts, games, replays),
// seeded from its own JSON file, and the shared rules (money, prices, timers, economy curves).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// Marks a method of GameState as the handler of the request event of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class EventAttribute : Attribute
    {
        public bool NoAuth;
    }

    public sealed class Account
    {
        public string Id;
        public string Password;
        public string Token;
        // nick, money, user, storages, mines, camps, training_ground, troops, heroes, army,
        // battle_plans, current_campaign_stage_index, league, pending_pve, pending_pvp, events, ...
        public JsonObject D;

        public string Nick { get { return J.Str(D["nick"]) ?? string.Empty; } }
        public JsonObject Money { get { return (JsonObject)D["money"]; } }
        public JsonObject User { get { return (JsonObject)D["user"]; } }
        public JsonArray List(string key) { return (JsonArray)D[key]; }
    }

    /// <summary>
    /// Small readers for JSON values that may come as numbers or strings.
    /// </summary>
    public static class J
    {
        public static string Str(JsonNode n)
        {
            if (n == null) return null;
            if (n is JsonValue v && v.GetValueKind() == JsonValueKind.String) return v.GetValue<string>();
            return n.ToJsonString();
        }

        public static double Num(JsonNode n, double def = 0)
        {
            string s = Str(n);
            return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : def;
        }

        public static int Int(JsonNode n, int def = 0) { return (int)Num(n, def); }
        public static long Long(JsonNode n, long def = 0) { return (long)Num(n, def); }

        public static bool Bool(JsonNode n)
        {
            string s = Str(n);
            return s != null && s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static JsonNode Copy(JsonNode n) { return n?.DeepClone(); }

        public static IEnumerable<JsonObject> Objs(JsonNode n)
        {
            return (n as JsonArray ?? new JsonArray()).OfType<JsonObject>();
        }
    }

    public sealed partial class GameState
    {
        public static readonly string[] Currencies = { "Premium", "Freemium1", "Freemium2", "Freemium3" };

        private readonly JsonObject _seed;
        private readonly List<Account> _accounts = new List<Account>();
        private readonly JsonArray _outposts = new JsonArray();
        private readonly JsonArray _replays = new JsonArray();
        private readonly Dictionary<string, JsonObject> _games = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonObject> _linkCodes = new Dictionary<string, JsonObject>();
        private readonly Random _random = new Random();
        private readonly Dictionary<string, MethodInfo> _handlers = new Dictionary<string, MethodInfo>();

        public GameState(string seedJson)
        {
            _seed = (JsonObject)JsonNode.Parse(seedJson);
            foreach (JsonObject outpost in J.Objs(League["outposts"]))
            {
                var copy = (JsonObject)outpost.DeepClone();
                JsonObject owner = SeedPlayer(J.Str(copy["owner"]));
                copy["owner_nick"] = owner != null ? J.Str(owner["nick"]) : null;
                copy["captured_at"] = owner != null ? Timestamp() : null;
                copy["last_harvest_at"] = owner != null ? Timestamp() : null;
                copy["protected_until"] = null;
                _outposts.Add(copy);
            }
            foreach (MethodInfo method in typeof(GameState).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (method.GetCustomAttribute<EventAttribute>() != null)
                {
                    _handlers[method.Name] = method;
                }
            }
        }

        public static long Timestamp() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        private JsonObject Tables { get { return (JsonObject)_seed["tables"]; } }
        private JsonObject WorldMap { get { return (JsonObject)_seed["world_map"]; } }
        private JsonObject League { get { return (JsonObject)_seed["league"]; } }
        private JsonObject Content { get { return (JsonObject)_seed["content"]; } }

        public Account AccountByToken(string token)
        {
            return string.IsNullOrEmpty(token) ? null : _accounts.Find(a => a.Token == token);
        }

        private Account AccountById(string id) { return _accounts.Find(a => a.Id == id); }

        private JsonObject SeedPlayer(string id)
        {
            return J.Objs(_seed["players"]).FirstOrDefault(p => J.Str(p["id"]) == id);
        }

        /// <summary>
        /// Runs the event's handler on the call's account, after bringing the account's timers up
        /// to now. Unknown events answer 404, a missing or stale token 401.
        /// </summary>
        public JsonObject Dispatch(Call call, string name, JsonObject body)
        {
            if (!_handlers.TryGetValue(name, out MethodInfo method))
            {
                throw new ApiError(404, "unknown request event: " + name);
            }
            if (call.Account == null && !method.GetCustomAttribute<EventAttribute>().NoAuth)
            {
                throw new ApiError(401, "not authenticated");
            }
            if (call.Account != null)
            {
                Settle(call.Account, call.Now);
            }
            try
            {
                return (JsonObject)method.Invoke(this, new object[] { call, body });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                if (e.InnerException is ApiError)
                {
                    throw e.InnerException;
                }
                throw new ApiError(400, e.InnerException.Message);
            }
        }

        private string NewId(int length = 16)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var buffer = new char[length];
            for (int i = 0; i < length; i++)
            {
                buffer[i] = chars[_random.Next(chars.Length)];
            }
            return new string(buffer);
        }

        #region money
        /// <summary>
        /// A currency named by the client: the enum name, or its number.
        /// </summary>
        private static string Currency(JsonNode n)
        {
            string s = J.Str(n);
            if (int.TryParse(s, out int index) && index >= 0 && index < Currencies.Length)
            {
                return Currencies[index];
            }
            if (!Currencies.Contains(s))
            {
                throw new ApiError(400, "unknown resource_type " + s);
            }
            return s;
        }

        private static int Get(JsonObject money, string currency) { return J.Int(money[currency]); }

        /// <summary>
        /// Adds every currency of a price (or reward: league_points is skipped), times p_factor.
        /// </summary>
        private static void AddMoney(Account a, JsonObject price, int factor = 1)
        {
            if (price == null) return;
            foreach (string currency in Currencies)
            {
                if (price.ContainsKey(currency))
                {
                    a.Money[currency] = Get(a.Money, currency) + factor * J.Int(price[currency]);
                }
            }
        }

        /// <summary>
        /// Takes a price; what is missing is refused (402), or with complete_with_premium paid in
        /// premium at the exchange rate of the economy content, as the client's missing-resources
        /// popup prices it.
        /// </summary>
        private void Pay(Account a, JsonObject price, bool withPremium)
        {
            if (price == null) return;
            int premium = J.Int(price["Premium"]);
            var missing = new List<KeyValuePair<string, int>>();
            foreach (string currency in Currencies.Skip(1))
            {
                int lack = J.Int(price[currency]) - Get(a.Money, currency);
                if (lack > 0) missing.Add(new KeyValuePair<string, int>(currency, lack));
            }
            if (missing.Count > 0)
            {
                if (!withPremium) throw new ApiError(402, "not enough resources");
                premium += PremiumForFreemium(missing);
            }
            if (Get(a.Money, "Premium") < premium) throw new ApiError(402, "not enough premium");

            foreach (string currency in Currencies.Skip(1))
            {
                a.Money[currency] = Math.Max(0, Get(a.Money, currency) - J.Int(price[currency]));
            }
            a.Money["Premium"] = Get(a.Money, "Premium") - premium;
        }

        private void PayPremium(Account a, int premium)
        {
            if (Get(a.Money, "Premium") < premium) throw new ApiError(402, "not enough premium");
            a.Money["Premium"] = Get(a.Money, "Premium") - premium;
        }

        /// <summary>
        /// The bank's capacity of a currency: the sum of its storages' capacities.
        /// </summary>
        private int BankMax(Account a, string currency)
        {
            int max = 0;
            foreach (JsonObject storage in J.Objs(a.D["storages"]))
            {
                if (J.Str(storage["resource_type"]) == currency)
                {
                    JsonObject row = Row("storages", storage, J.Int(storage["level"]));
                    max += row != null ? J.Int(row["storage_capacity"]) : 0;
                }
            }
            return max;
        }
        #endregion

        #region economy (same curves as the client's EconomyContent)
        private static List<int[]> Curve(JsonNode table)
        {
            var curve = new List<int[]>();
            foreach (var pair in (JsonObject)table)
            {
                curve.Add(new[] { int.Parse(pair.Key), J.Int(pair.Value) });
            }
            return curve;
        }

        private static int CurveValue(List<int[]> curve, int value)
        {
            int[] min = curve[0], max = curve[0];
            for (int i = 0; i < curve.Count; i++)
            {
                max = curve[i];
                if (max[0] > value || i == curve.Count - 1) break;
                min = max;
            }
            if (value < min[0]) return 1;
            float ratio = (float)(value - min[0]) / (max[0] - min[0]);
            return (int)(ratio * (max[1] - min[1])) + min[1];
        }

        private int PremiumForTime(long left, int total)
        {
            if (left <= 0) return 0;
            if (left > total) total = (int)left;
            float ratio = (float)left / total;
            int premium = (int)(CurveValue(Curve(Content["economy"]["seconds"]), total) * ratio);
            return premium <= 0 ? 1 : premium;
        }

        private int PremiumForFreemium(List<KeyValuePair<string, int>> amounts)
        {
            int premium = 0;
            foreach (var amount in amounts)
            {
                premium += CurveValue(Curve(Content["economy"][amount.Key.ToLower()]), amount.Value);
            }
            return premium <= 0 ? 1 : premium;
        }
        #endregion

        #region building tables and timers
        /// <summary>
        /// The table row of a building kind ("camps", "mines", "storages", "hero_tent") at a level;
        /// camps are told apart by name_key, mines and storages by resource_type.
        /// </summary>
        private JsonObject Row(string kind, JsonObject building, int level)
        {
            return Rows(kind, building).FirstOrDefault(r => J.Int(r["level"]) == level);
        }

        private JsonObject NextRow(string kind, JsonObject building)
        {
            int level = J.Int(building["level"]);
            return Rows(kind, building).Where(r => J.Int(r["level"]) > level).OrderBy(r => J.Int(r["level"])).FirstOrDefault();
        }

        private IEnumerable<JsonObject> Rows(string kind, JsonObject building)
        {
            IEnumerable<JsonObject> rows = J.Objs(Tables[kind]);
            if (building.ContainsKey("name_key")) return rows.Where(r => J.Str(r["name_key"]) == J.Str(building["name_key"]));
            if (building.ContainsKey("resource_type")) return rows.Where(r => J.Str(r["resource_type"]) == J.Str(building["resource_type"]));
            return rows;
        }

        /// <summary>
        /// Starts the upgrade to the next level: pays its price and sets next_level_at (an upgrade
        /// without build time ends at once).
        /// </summary>
        private void Upgrade(Call c, string kind, JsonObject building, JsonObject body)
        {
            JsonObject next = NextRow(kind, building);
            if (next == null || building["next_level_at"] != null)
            {
                throw new ApiError(400, "no upgrade possible");
            }
            Pay(c.Account, next["build_cost"] as JsonObject, J.Bool(body["complete_with_premium"]));
            building["next_level_at"] = c.Now + J.Int(next["build_time"]);
            SettleBuilding(kind, building, c.Now);
        }

        /// <summary>
        /// Ends a running upgrade now, for the premium price of the time left.
        /// </summary>
        private void Accelerate(Call c, string kind, JsonObject building)
        {
            JsonObject next = NextRow(kind, building);
            if (next == null || building["next_level_at"] == null)
            {
                throw new ApiError(400, "nothing to accelerate");
            }
            PayPremium(c.Account, PremiumForTime(J.Long(building["next_level_at"]) - c.Now, J.Int(next["build_time"])));
            building["next_level_at"] = c.Now;
            SettleBuilding(kind, building, c.Now);
        }

        private void SettleBuilding(string kind, JsonObject building, long now)
        {
            if (building["next_level_at"] != null && J.Long(building["next_level_at"]) <= now)
            {
                JsonObject next = NextRow(kind, building);
                if (next != null) building["level"] = J.Int(next["level"]);
                building["next_level_at"] = null;
            }
        }

        /// <summary>
        /// Brings the account to now: finished upgrades take their level, camps train their troops
        /// (one unit per production_rate seconds up to max_population).
        /// </summary>
        private void Settle(Account a, long now)
        {
            foreach (string kind in new[] { "storages", "mines", "camps" })
            {
                foreach (JsonObject building in J.Objs(a.D[kind])) SettleBuilding(kind, building, now);
            }
            SettleBuilding("hero_tent", (JsonObject)a.D["training_ground"], now);

            foreach (JsonObject camp in J.Objs(a.D["camps"]))
            {
                JsonObject row = Row("camps", camp, J.Int(camp["level"]));
                if (row == null) continue;
                JsonObject troop = Unit(a, "troops", J.Str(row["unit_name_key"]), true);
                int max = J.Int(row["max_population"]);
                int rate = Math.Max(1, J.Int(row["production_rate"]));
                int quantity = J.Int(troop["quantity"]);
                if (quantity >= max)
                {
                    troop["new_unit_at"] = null;
                    continue;
                }
                long at = troop["new_unit_at"] != null ? J.Long(troop["new_unit_at"]) : now + rate;
                while (at <= now && quantity < max)
                {
                    quantity++;
                    at += rate;
                }
                troop["quantity"] = quantity;
                troop["new_unit_at"] = quantity < max ? at : (long?)null;
            }
        }

        /// <summary>
        /// The account's entry of a troop or hero ("troops"/"heroes"), made empty when asked.
        /// </summary>
        private static JsonObject Unit(Account a, string list, string nameKey, bool create)
        {
            JsonObject unit = J.Objs(a.D[list]).FirstOrDefault(u => J.Str(u["unit_name_key"]) == nameKey);
            if (unit == null && create)
            {
                unit = new JsonObject { ["unit_name_key"] = nameKey, ["quantity"] = 0, ["new_unit_at"] = null, ["evolutions"] = new JsonArray() };
                a.List(list).Add(unit);
            }
            return unit;
        }
        #endregion
    }
}
