// Stand-in for the game's server: request events of the account (start-up, session, user, content,
// news, shop, push devices, third-party accounts, device linking).
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public sealed partial class GameState
    {
        #region start-up and session
        /// <summary>
        /// The start URL's answer: the environment and the API url, which is this server.
        /// </summary>
        [Event(NoAuth = true)]
        private JsonObject client(Call c, JsonObject body)
        {
            return new JsonObject { ["env"] = J.Str(_seed["env"]) ?? "development", ["api_url"] = c.BaseUrl };
        }

        /// <summary>
        /// A new account from the seed's new_player, with a random id, password and token.
        /// </summary>
        [Event(NoAuth = true)]
        private JsonObject user_create(Call c, JsonObject body)
        {
            var a = new Account { Id = NewId(), Password = NewId(), Token = NewId(32) };
            a.D = (JsonObject)_seed["new_player"].DeepClone();
            if (body["nick"] != null) a.D["nick"] = J.Str(body["nick"]);
            foreach (JsonObject mine in J.Objs(a.D["mines"]))
            {
                mine["last_harvest_at"] ??= c.Now;
            }
            a.D["league"] = new JsonObject
            {
                ["name_key"] = J.Str(a.D["league_name_key"]),
                ["end_at"] = c.Now + J.Int(_seed["season_seconds"]),
                ["score"] = 0
            };
            a.D["pending_pve"] = new JsonArray();
            a.D["pending_pvp"] = new JsonArray();
            a.D["events"] = new JsonArray();
            a.D["push_devices"] = new JsonArray();
            _accounts.Add(a);
            c.Account = a;

            JsonObject answer = Session(a, true);
            answer["battle_plans"] = J.Copy(a.D["battle_plans"]);
            answer["world_map"] = WorldMapOf(a);
            return answer;
        }

        [Event(NoAuth = true)]
        private JsonObject login(Call c, JsonObject body)
        {
            Account a = AccountById(J.Str(body["id"]));
            if (a == null || a.Password != J.Str(body["password"]))
            {
                throw new ApiError(401, "wrong id or password");
            }
            c.Account = a;
            Settle(a, c.Now);
            return Session(a, false);
        }

        /// <summary>
        /// Resumes the session of the token sent in X_API_TOKEN (or the body's "token").
        /// </summary>
        [Event(NoAuth = true)]
        private JsonObject session_get(Call c, JsonObject body)
        {
            Account a = c.Account ?? AccountByToken(J.Str(body["token"]));
            if (a == null)
            {
                throw new ApiError(401, "unknown token");
            }
            c.Account = a;
            Settle(a, c.Now);
            return Session(a, false);
        }

        private JsonObject Session(Account a, bool withPassword)
        {
            var answer = new JsonObject { ["token"] = a.Token, ["id"] = a.Id };
            if (withPassword) answer["password"] = a.Password;
            answer["user"] = UserOf(a);
            answer["money"] = J.Copy(a.Money);
            return answer;
        }

        private JsonObject UserOf(Account a)
        {
            var user = (JsonObject)a.User.DeepClone();
            user["nick"] = a.Nick;
            user["money"] = J.Copy(a.Money);
            return user;
        }

        [Event(NoAuth = true)]
        private JsonObject forgot_password(Call c, JsonObject body)
        {
            return new JsonObject();
        }
        #endregion

        #region user
        [Event]
        private JsonObject user_money_get(Call c, JsonObject body)
        {
            return new JsonObject { ["money"] = J.Copy(c.Account.Money) };
        }

        /// <summary>
        /// Records a tutorial step. The tutorial's first hero purchase (step
        /// hero_shop_first_purchase, data = the hero) gives that hero for its price.
        /// </summary>
        [Event]
        private JsonObject tutorial_update(Call c, JsonObject body)
        {
            string step = J.Str(body["step"]);
            JsonArray steps = (JsonArray)c.Account.User["tutorial_completed"];
            if (!string.IsNullOrEmpty(step) && !steps.Any(s => J.Str(s) == step))
            {
                steps.Add(step);
                if (step == "hero_shop_first_purchase" && body["data"] != null)
                {
                    string hero = J.Str(body["data"]);
                    JsonObject price = UnitPrice(hero);
                    foreach (string currency in Currencies)
                    {
                        c.Account.Money[currency] = System.Math.Max(0, Get(c.Account.Money, currency) - J.Int(price?[currency]));
                    }
                    AddHero(c.Account, hero, 1);
                }
            }
            return new JsonObject();
        }

        [Event]
        private JsonObject user_update(Call c, JsonObject body)
        {
            if (body["nick"] != null)
            {
                c.Account.D["nick"] = J.Str(body["nick"]);
                foreach (JsonObject plan in J.Objs(c.Account.D["battle_plans"])) plan["owner"] = c.Account.Nick;
                foreach (JsonObject outpost in J.Objs(_outposts).Where(o => J.Str(o["owner"]) == c.Account.Id)) outpost["owner_nick"] = c.Account.Nick;
            }
            return new JsonObject { ["user"] = UserOf(c.Account) };
        }
        #endregion

        #region content and news
        private JsonObject ContentOf(string key) { return (JsonObject)Content[key].DeepClone(); }

        [Event] private JsonObject content_revision_exchange_rate(Call c, JsonObject body) { return ContentOf("economy"); }
        [Event] private JsonObject content_revision_league(Call c, JsonObject body) { return ContentOf("league"); }
        [Event] private JsonObject content_revision_unit(Call c, JsonObject body) { return ContentOf("unit"); }
        [Event] private JsonObject content_revision_conquest_reward(Call c, JsonObject body) { return ContentOf("conquest_reward"); }

        /// <summary>
        /// Test seeding: a news item published to everyone.
        /// </summary>
        public void AddNews(JsonObject item)
        {
            ((JsonArray)_seed["news"]).Add(item);
        }

        [Event]
        private JsonObject news(Call c, JsonObject body)
        {
            return new JsonObject { ["news"] = J.Copy(_seed["news"]) };
        }

        /// <summary>
        /// The build cost of a unit, from the unit content revision (as the hero shop prices it).
        /// </summary>
        private JsonObject UnitPrice(string nameKey)
        {
            JsonObject row = J.Objs(Content["unit"]["data"]).FirstOrDefault(u => J.Str(u["name_key"]) == nameKey);
            return row?["build_cost"] as JsonObject;
        }
        #endregion

        #region shop and push
        /// <summary>
        /// A store purchase the client reports (its billing stand-in answers unpaid unless a test
        /// makes it pay): adds the shop item's currencies. The receipt is not checked here.
        /// </summary>
        [Event]
        private JsonObject shop_buy(Call c, JsonObject body)
        {
            JsonObject item = _seed["shop_items"]?[J.Str(body["shop_item_name_key"]) ?? string.Empty] as JsonObject;
            if (item == null || body["customer_data"] == null)
            {
                throw new ApiError(404, "unknown shop item");
            }
            AddMoney(c.Account, item);
            return new JsonObject();
        }

        [Event]
        private JsonObject push_device_badge(Call c, JsonObject body)
        {
            return new JsonObject();
        }

        [Event]
        private JsonObject push_device_add(Call c, JsonObject body)
        {
            push_device_remove(c, body);
            c.Account.List("push_devices").Add(body.DeepClone());
            return new JsonObject();
        }

        [Event]
        private JsonObject push_device_remove(Call c, JsonObject body)
        {
            JsonArray devices = c.Account.List("push_devices");
            foreach (JsonObject device in J.Objs(devices).Where(d => J.Str(d["device_token"]) == J.Str(body["device_token"])).ToList())
            {
                devices.Remove(device);
            }
            return new JsonObject();
        }
        #endregion

        #region third-party accounts and device linking
        [Event]
        private JsonObject third_party_authentication_get(Call c, JsonObject body)
        {
            return new JsonObject { ["apple_player_id"] = J.Str(c.Account.D["apple_player_id"]), ["google_user_id"] = J.Str(c.Account.D["google_user_id"]) };
        }

        /// <summary>
        /// Which account a game-service account belongs to: {id, nick}, or {} when none.
        /// </summary>
        [Event]
        private JsonObject third_party_authentication_check(Call c, JsonObject body)
        {
            string google = J.Str(body["google_user_id"]) ?? J.Str(body["auth_data"]?["google_user_id"]);
            Account owner = google == null ? null : _accounts.Find(a => J.Str(a.D["google_user_id"]) == google);
            return owner == null ? new JsonObject() : new JsonObject { ["id"] = owner.Id, ["nick"] = owner.Nick };
        }

        /// <summary>
        /// Links the game-service account of the auth data to this account; an empty answer is the
        /// success the client expects.
        /// </summary>
        [Event]
        private JsonObject third_party_authentication_connect(Call c, JsonObject body)
        {
            JsonObject auth = body["auth_data"] as JsonObject ?? body;
            foreach (string key in new[] { "google_user_id", "apple_player_id" })
            {
                if (auth[key] != null) c.Account.D[key] = J.Str(auth[key]);
            }
            return new JsonObject();
        }

        /// <summary>
        /// An 8-character code, valid link_code_seconds, that another device links with.
        /// </summary>
        [Event]
        private JsonObject link_device_link_code(Call c, JsonObject body)
        {
            string code = NewId(8);
            long expire = c.Now + J.Int(_seed["link_code_seconds"], 600);
            _linkCodes[code] = new JsonObject { ["account"] = c.Account.Id, ["expire_at"] = expire, ["target_platform"] = J.Str(body["target_platform"]) };
            return new JsonObject { ["link_code"] = code, ["link_code_expire_at"] = expire };
        }

        private Account LinkedAccount(Call c, JsonObject body)
        {
            string code = (J.Str(body["link_code"]) ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant();
            if (!_linkCodes.TryGetValue(code, out JsonObject link) || J.Long(link["expire_at"]) < c.Now)
            {
                throw new ApiError(404, "unknown or expired link code");
            }
            return AccountById(J.Str(link["account"]));
        }

        [Event]
        private JsonObject link_device_check_link_code(Call c, JsonObject body)
        {
            return new JsonObject { ["nick"] = LinkedAccount(c, body).Nick };
        }

        /// <summary>
        /// Hands over the credentials of the code's account; the code is used up.
        /// </summary>
        [Event]
        private JsonObject link_device_link(Call c, JsonObject body)
        {
            Account a = LinkedAccount(c, body);
            _linkCodes.Remove((J.Str(body["link_code"]) ?? string.Empty).Replace(" ", string.Empty).ToUpperInvariant());
            return new JsonObject { ["id"] = a.Id, ["password"] = a.Password, ["nick"] = a.Nick };
        }
        #endregion
    }
}
