// Stand-in for the game's GameSparks backend (its Cloud Code and data): accounts kept in memory, seeded from backend.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using GameSparks.Core;

namespace GameSparks.Server
{
    /// <summary>A player's account and profile as the backend keeps them.</summary>
    public class Account
    {
        public string id, userName, password, displayName, deviceId, vkId;
        public int gold, silver, character, sessionNum, matches, weeklyScore, maxLeague;
        public float rating;
        public long weeklyId;
        public bool weeklyClaimed;
        public bool[] bought;
        public int[] characterCards;
        public string[][] slots;
        public JsonObject[] chests;
        public long[] chestEnds;
        public readonly Dictionary<string, int> skills = new Dictionary<string, int>();
        public readonly Dictionary<string, int> cards = new Dictionary<string, int>();
        public readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal JsonNode searching; // the matchmaking request being searched for
    }

    /// <summary>Answers each request and event key from the stored accounts, as the game's Cloud Code did.</summary>
    public static class Backend
    {
        static readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        static readonly HashSet<string> googlePurchases = new HashSet<string>();
        static JsonNode data;
        static Random random = new Random(1);

        /// <summary>The seed data: the new-account template, characters, rating, weekly event, shop, chests, upgrade costs.</summary>
        public static string DataFile = Path.Combine(AppContext.BaseDirectory, "GameSparks", "Server", "backend.json");

        /// <summary>Off: the SDK is not Available and requests time out.</summary>
        public static bool Reachable = true;

        /// <summary>Off: matchmaking ends with MatchNotFoundMessage.</summary>
        public static bool FindsMatches = true;

        /// <summary>Seconds from a matchmaking request to its match.</summary>
        public static float MatchmakingTime = 5f;

        /// <summary>Participants of each match: the searching player, then made-up players whose access tokens are in MatchServer.Matches.</summary>
        public static int PlayersPerMatch = 1;

        /// <summary>Added to the real clock to make the server's clock (chest timers, weekly events).</summary>
        public static TimeSpan TimeShift;

        public static readonly List<Account> Accounts = new List<Account>();

        public static void Reset()
        {
            foreach (var account in Accounts) account.searching = null;
            Accounts.Clear();
            sessions.Clear();
            googlePurchases.Clear();
            MatchServer.Reset();
            data = null;
            random = new Random(1);
            Reachable = FindsMatches = true;
            MatchmakingTime = 5f;
            PlayersPerMatch = 1;
            TimeShift = TimeSpan.Zero;
        }

        static JsonNode Data
        {
            get { return data ?? (data = JsonNode.Parse(File.ReadAllText(DataFile), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })); }
        }

        static long Now
        {
            get { return DateTimeOffset.UtcNow.Add(TimeShift).ToUnixTimeMilliseconds(); }
        }

        static long WeekLength
        {
            get { return (long)Data["weeklyEvent"]["durationDays"] * 86400000; }
        }

        static long Week
        {
            get { return Now / WeekLength; }
        }

        internal static string Handle(string json, string authToken)
        {
            var reply = new JsonObject();
            var sd = new JsonObject();
            JsonObject error;
            try
            {
                var q = JsonNode.Parse(json);
                string type = (string)q["@class"];
                if (type == ".DeviceAuthenticationRequest" || type == ".AuthenticationRequest") error = Authenticate(q, reply, sd);
                else if (!sessions.TryGetValue(authToken ?? "", out var a)) error = Error("authentication", "NOTAUTHORIZED");
                else if (type == ".AccountDetailsRequest") error = AccountDetails(a, reply, sd);
                else if (type == ".LogEventRequest") error = LogEvent(a, q, sd);
                else if (type == ".GooglePlayBuyGoodsRequest") error = GooglePurchase(a, q, reply);
                else if (type == ".MatchmakingRequest") error = Matchmaking(a, q, sd);
                else if (type == ".ListVirtualGoodsRequest") error = ListGoods(q, reply);
                else error = Error("error", "UNKNOWN_REQUEST");
            }
            catch (Exception e)
            {
                error = Error("error", e.Message);
            }
            reply["scriptData"] = sd;
            if (error != null) reply["error"] = error;
            return reply.ToJsonString();
        }

        static JsonObject Error(string key, string value = null)
        {
            return new JsonObject { [key] = value ?? key };
        }

        static JsonObject Authenticate(JsonNode q, JsonObject reply, JsonObject sd)
        {
            Account a;
            string vkToken = (string)q["segments"]?["VkAccessToken"];
            if ((string)q["@class"] == ".AuthenticationRequest")
            {
                a = Accounts.Find(x => x.userName == (string)q["userName"] && x.password == (string)q["password"]);
                if (a == null) return Error("DETAILS", "UNRECOGNISED");
            }
            else if (vkToken != null)
            {
                // The client logs in with the VK account's user name and password, sent with this "error".
                string vkId = VkId(vkToken);
                if (vkId == null) return Error("VkError", "InvalidToken");
                a = Accounts.Find(x => x.vkId == vkId) ?? NewAccount(null);
                a.vkId = vkId;
                sd["AccountUserName"] = a.userName;
                sd["AccountPassword"] = a.password;
                return Error("VkError", "Success");
            }
            else
            {
                string device = (string)q["deviceId"];
                a = Accounts.Find(x => x.deviceId == device) ?? NewAccount(device);
            }
            a.sessionNum++;
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = a;
            reply["authToken"] = token;
            reply["userId"] = a.id;
            reply["displayName"] = a.displayName;
            CharacterBlock(a, sd);
            SkillBlock(a, sd);
            sd["sessionNum"] = a.sessionNum;
            return null;
        }

        static string VkId(string token)
        {
            return token != null && token.Length > 3 && token.StartsWith("vk-") && token.Skip(3).All(char.IsDigit) ? token.Substring(3) : null;
        }

        static Account NewAccount(string deviceId)
        {
            var t = Data["account"];
            int n = Accounts.Count + 1;
            var a = new Account
            {
                id = n.ToString("x24"),
                userName = "player" + n,
                password = random.Next().ToString("x8"),
                displayName = string.Format((string)t["displayName"], n),
                deviceId = deviceId,
                gold = (int)t["gold"],
                silver = (int)t["silver"],
                character = (int)t["character"],
                bought = t["bought"].Deserialize<bool[]>(),
                characterCards = t["characterCards"].Deserialize<int[]>(),
                slots = t["slots"].Deserialize<string[][]>(),
                weeklyId = Week,
            };
            foreach (var skill in Data["skills"].AsArray())
            {
                a.skills[(string)skill["code"]] = (int)skill["level"];
                a.cards[(string)skill["code"]] = (int)skill["cards"];
            }
            var chests = t["chests"].AsArray();
            a.chests = new JsonObject[chests.Count];
            a.chestEnds = new long[chests.Count];
            foreach (var chest in chests)
                if (!string.IsNullOrEmpty((string)chest)) AddChest(a, (string)chest);
            Accounts.Add(a);
            return a;
        }

        /// <summary>Puts a chest into a free slot; chests crack one after another. False when every slot is busy.</summary>
        internal static bool AddChest(Account a, string name)
        {
            int slot = Array.IndexOf(a.chests, null);
            if (slot < 0) return false;
            var kind = ChestKind(name);
            int crackingTime = (int)kind["crackingTime"];
            a.chestEnds[slot] = Math.Max(Now, a.chestEnds.Max()) + crackingTime * 1000L;
            a.chests[slot] = new JsonObject { ["name"] = name, ["crackingTime"] = crackingTime, ["reward"] = ChestReward(kind) };
            return true;
        }

        static JsonNode ChestKind(string name)
        {
            return Data["chests"].AsArray().FirstOrDefault(c => (string)c["name"] == name);
        }

        static JsonObject ChestReward(JsonNode kind)
        {
            var reward = Reward("chest");
            Add(reward, "Silver", Roll(kind["silver"]));
            Add(reward, "Gold", Roll(kind["gold"]));
            var skills = Data["skills"].AsArray();
            Add(reward, (string)skills[random.Next(skills.Count)]["code"], Roll(kind["cards"]));
            var locked = Data["characters"].AsArray().Where(c => (int)c["needCards"] > 0).ToList();
            Add(reward, (string)locked[random.Next(locked.Count)]["name"], Roll(kind["characterCards"]));
            return reward;
        }

        static int Roll(JsonNode range)
        {
            return random.Next((int)range[0], (int)range[1] + 1);
        }

        static JsonObject Reward(string reason)
        {
            return new JsonObject { ["reason"] = reason, ["currencies"] = new JsonArray(), ["VGoods"] = new JsonArray() };
        }

        static void Add(JsonObject reward, string name, int quantity)
        {
            if (quantity > 0)
                reward[name == "Gold" || name == "Silver" ? "currencies" : "VGoods"].AsArray().Add(new JsonObject { ["name"] = name, ["quantity"] = quantity });
        }

        /// <summary>Gives a reward's currencies, skill cards and character cards.</summary>
        static void Grant(Account a, JsonNode reward)
        {
            foreach (var key in new[] { "currencies", "VGoods" })
            {
                foreach (var good in reward?[key]?.AsArray() ?? new JsonArray())
                {
                    string name = (string)good["name"];
                    int quantity = (int)good["quantity"];
                    if (name == "Gold") a.gold += quantity;
                    else if (name == "Silver") a.silver += quantity;
                    else if (a.cards.ContainsKey(name)) a.cards[name] += quantity;
                    else a.characterCards[(int)Data["characters"].AsArray().First(c => (string)c["name"] == name)["type"]] += quantity;
                }
            }
        }

        static void CharacterBlock(Account a, JsonObject sd)
        {
            sd["currentCharacterType"] = a.character;
        }

        static void SkillBlock(Account a, JsonObject sd)
        {
            sd["virtualGoods"] = JsonSerializer.SerializeToNode(a.cards);
            sd["skills"] = JsonSerializer.SerializeToNode(a.skills);
            sd["skill_set_active"] = JsonSerializer.SerializeToNode(a.slots[a.character]);
        }

        static void CurrencyBlock(Account a, JsonObject sd)
        {
            sd["goldCurrencyAmount"] = a.gold;
            sd["silverCurrencyAmount"] = a.silver;
        }

        static void ChestBlock(Account a, JsonObject sd)
        {
            sd["chestsInfo"] = new JsonArray(a.chests.Select(c => (JsonNode)(c == null ? "null" : c.ToJsonString())).ToArray());
            sd["endTimes"] = JsonSerializer.SerializeToNode(a.chestEnds);
        }

        static void CharactersBlock(Account a, JsonObject sd)
        {
            var list = new JsonArray();
            foreach (var c in Data["characters"].AsArray())
            {
                var info = c.DeepClone().AsObject();
                info["cardsCount"] = a.characterCards[(int)c["type"]];
                info["isBought"] = a.bought[(int)c["type"]];
                list.Add(info);
            }
            sd["charactersInfo"] = new JsonObject { ["data"] = list }.ToJsonString();
        }

        /// <summary>Current event: the one the player signed up to, while it runs. Last: the one that ended.</summary>
        static void WeeklyBlock(Account a, JsonObject sd)
        {
            sd["curWeeklyEventInfo"] = a.weeklyId == Week ? WeeklyInfo(a, a.weeklyId) : "null";
            sd["lastWeeklyEventInfo"] = a.weeklyId != 0 && a.weeklyId < Week ? WeeklyInfo(a, a.weeklyId) : "null";
        }

        static List<Account> WeeklyPlayers(long id)
        {
            return Accounts.Where(x => x.weeklyId == id).OrderByDescending(x => x.weeklyScore).ToList();
        }

        static JsonNode TournamentReward(int place)
        {
            return Data["weeklyEvent"]["rewardsInfo"].AsArray().Where(r => (int)r["placeRequirement"] >= place)
                .OrderBy(r => (int)r["placeRequirement"]).FirstOrDefault();
        }

        static string WeeklyInfo(Account a, long id)
        {
            var w = Data["weeklyEvent"];
            var players = WeeklyPlayers(id);
            var names = w["leaderboardNames"].AsArray();
            var weights = w["leaderboardWeights"].AsArray();
            return new JsonObject
            {
                ["id"] = id,
                ["leaderboardNames"] = names.DeepClone(),
                ["leaderboardWeights"] = weights.DeepClone(),
                ["participants"] = new JsonArray(players.Select((x, i) => (JsonNode)new JsonObject
                {
                    ["id"] = x.id, ["displayName"] = x.displayName, ["rank"] = i + 1, ["score"] = x.weeklyScore,
                }).ToArray()),
                ["participantsGlobalScore"] = new JsonArray(players.Select(x =>
                    (JsonNode)(int)names.Select((n, i) => x.stats.GetValueOrDefault((string)n) * (float)weights[i]).Sum()).ToArray()),
                ["endTime"] = (id + 1) * WeekLength,
                ["reward"] = id < Week && !a.weeklyClaimed && TournamentReward(players.IndexOf(a) + 1) != null,
                ["rewardsInfo"] = w["rewardsInfo"].DeepClone(),
                ["totalPlayers"] = players.Count,
            }.ToJsonString();
        }

        static void RatingBlock(Account a, JsonObject sd, float scoreDelta = 0, JsonNode reward = null)
        {
            var ranks = Data["rating"]["ranksInfo"].AsArray();
            var rankParticipants = new JsonArray();
            int rank = 0, league = 0;
            for (int r = 0; r < ranks.Count; r++)
            {
                var leagues = ranks[r]["leagues"].AsArray();
                Func<float, JsonNode, JsonNode, bool> within = (score, low, high) =>
                    score >= (int)low["minPoints"] && ((int)high["maxPoints"] == -1 || score <= (int)high["maxPoints"]);
                var top = Accounts.Where(x => within(x.rating, leagues[0], leagues[leagues.Count - 1])).OrderByDescending(x => x.rating).Take(10);
                rankParticipants.Add(new JsonObject
                {
                    ["participants"] = new JsonArray(top.Select((x, i) => (JsonNode)new JsonObject
                    {
                        ["id"] = x.id, ["displayName"] = x.displayName, ["rank"] = i + 1, ["score"] = (int)x.rating,
                    }).ToArray()),
                });
                for (int l = 0; l < leagues.Count; l++)
                {
                    if (within(a.rating, leagues[l], leagues[l]))
                    {
                        rank = r;
                        league = l;
                    }
                }
            }
            sd["RatingSystemInfo"] = new JsonObject
            {
                ["ranksInfo"] = ranks.DeepClone(),
                ["score"] = a.rating,
                ["rankParticipants"] = rankParticipants,
                ["scoreDelta"] = scoreDelta,
                ["reward"] = reward?.DeepClone(),
                ["playersMaxRankNum"] = rank,
                ["playersMaxLeagueNum"] = league,
            }.ToJsonString();
        }

        static JsonObject AccountDetails(Account a, JsonObject reply, JsonObject sd)
        {
            reply["displayName"] = a.displayName;
            reply["userId"] = a.id;
            reply["currencies"] = new JsonObject { ["Gold"] = a.gold, ["Silver"] = a.silver };
            CharacterBlock(a, sd);
            SkillBlock(a, sd);
            WeeklyBlock(a, sd);
            ChestBlock(a, sd);
            if (a.vkId != null) sd["VkAccount"] = 1;
            sd["sessionNum"] = a.sessionNum;
            CharactersBlock(a, sd);
            RatingBlock(a, sd);
            sd["general_newsfeed"] = Data["newsfeed"].DeepClone();
            return null;
        }

        static JsonObject LogEvent(Account a, JsonNode q, JsonObject sd)
        {
            switch ((string)q["eventKey"])
            {
                case "clock_sync_request":
                    sd["timeStamp"] = Now;
                    return null;
                case "get_weekly_event_info":
                    WeeklyBlock(a, sd);
                    return null;
                case "weekly_event_sign_up_request":
                    if (a.weeklyId != Week)
                    {
                        a.weeklyId = Week;
                        a.weeklyScore = 0;
                        a.weeklyClaimed = false;
                    }
                    WeeklyBlock(a, sd);
                    return null;
                case "get_weekly_event_reward_request":
                    return WeeklyReward(a, sd);
                case "link_vk_account":
                    return LinkVk(a, (string)q["vk_access_token"], (int)q["link_account_mode"], sd);
                case "open_character_request":
                    return OpenCharacter(a, (int)q["type"], (int)q["buyCards"] != 0, sd);
                case "set_character_type":
                    return SetCharacter(a, (int)q["type"], sd);
                case "upgrade_skill":
                    return UpgradeSkill(a, (string)q["skill"], sd);
                case "set_skill_slot":
                    return SetSkillSlot(a, (string)q["skill"], (int)q["slot"], sd);
                case "open_chest":
                    return OpenChest(a, (int)q["slotNum"], (int)q["forcibly"] != 0, sd);
                case "buy_random_content":
                    return BuyGood(a, (string)q["goodShortCode"], sd);
            }
            return Error("error", "UNKNOWN_EVENT");
        }

        static JsonObject WeeklyReward(Account a, JsonObject sd)
        {
            var reward = a.weeklyId != 0 && a.weeklyId < Week && !a.weeklyClaimed ? TournamentReward(WeeklyPlayers(a.weeklyId).IndexOf(a) + 1) : null;
            if (reward == null) return Error("error", "NoReward");
            Grant(a, reward["reward"]);
            foreach (var chest in reward["chests"]?.AsArray() ?? new JsonArray()) Grant(a, chest["reward"]);
            a.weeklyClaimed = true;
            CurrencyBlock(a, sd);
            SkillBlock(a, sd);
            WeeklyBlock(a, sd);
            return null;
        }

        /// <summary>Results are the client's LinkAccountResponse.Result: 0 another account has it, 1 use the other account, 2 linked, 3 already linked.</summary>
        static JsonObject LinkVk(Account a, string token, int mode, JsonObject sd)
        {
            string vkId = VkId(token);
            if (vkId == null) return Error("VkError", "InvalidToken");
            var other = Accounts.Find(x => x.vkId == vkId);
            if (other == a)
            {
                sd["result"] = 3;
            }
            else if (other != null && mode == 0)
            {
                sd["result"] = 0;
                sd["name"] = other.displayName;
            }
            else if (other != null && mode == 2)
            {
                sd["result"] = 1;
                sd["login"] = other.userName;
                sd["password"] = other.password;
            }
            else
            {
                if (other != null) other.vkId = null;
                a.vkId = vkId;
                sd["result"] = 2;
                sd["name"] = a.displayName;
            }
            return null;
        }

        static JsonObject OpenCharacter(Account a, int type, bool buyCards, JsonObject sd)
        {
            var c = Data["characters"].AsArray().FirstOrDefault(x => (int)x["type"] == type);
            if (c == null || a.bought[type]) return Error("error", "NotForSale");
            int need = (int)c["needCards"], missing = Math.Max(0, need - a.characterCards[type]);
            if (missing > 0 && !buyCards) return Error("error", "NotEnoughCards");
            int cost = (int)Math.Ceiling(missing * (float)c["cardCost"]);
            if (a.gold < cost) return Error("NotEnoughGold");
            a.gold -= cost;
            a.characterCards[type] += missing - need;
            a.bought[type] = true;
            a.character = type;
            SkillBlock(a, sd);
            CharacterBlock(a, sd);
            CurrencyBlock(a, sd);
            CharactersBlock(a, sd);
            return null;
        }

        static JsonObject SetCharacter(Account a, int type, JsonObject sd)
        {
            if (type < 0 || type >= a.bought.Length || !a.bought[type]) return Error("error", "CharacterLocked");
            a.character = type;
            CharacterBlock(a, sd);
            SkillBlock(a, sd);
            return null;
        }

        /// <summary>Level 0 (locked) to 1 takes one card; level L to L+1 takes the cost table's row L-1.</summary>
        static JsonObject UpgradeSkill(Account a, string code, JsonObject sd)
        {
            if (!a.skills.TryGetValue(code, out int level)) return Error("error", "UnknownSkill");
            var costs = Data["skillUpgrades"].AsArray();
            if (level > costs.Count) return Error("error", "MaxLevel");
            int cards = level == 0 ? 1 : (int)costs[level - 1]["cardsCost"];
            int silver = level == 0 ? 0 : (int)costs[level - 1]["silverCost"];
            if (a.cards[code] < cards) return Error("error", "NotEnoughCards");
            if (a.silver < silver) return Error("error", "NotEnoughSilver");
            a.cards[code] -= cards;
            a.silver -= silver;
            a.skills[code] = level + 1;
            sd["Silver"] = a.silver;
            SkillBlock(a, sd);
            return null;
        }

        /// <summary>Each character has its own 3 slots; slot -1 unequips.</summary>
        static JsonObject SetSkillSlot(Account a, string code, int slot, JsonObject sd)
        {
            var skill = Data["skills"].AsArray().FirstOrDefault(s => (string)s["code"] == code);
            if (skill == null || a.skills[code] == 0 || (int)skill["character"] != a.character || slot < -1 || slot > 2)
                return Error("error", "CannotEquip");
            var set = a.slots[a.character];
            for (int i = 0; i < set.Length; i++)
                if (set[i] == code) set[i] = "";
            if (slot >= 0) set[slot] = code;
            SkillBlock(a, sd);
            return null;
        }

        /// <summary>Free once under 5 minutes are left; earlier for gold (the client's ChestSlotInfo.GetCrackingCost).</summary>
        static JsonObject OpenChest(Account a, int slot, bool forcibly, JsonObject sd)
        {
            var chest = slot >= 0 && slot < a.chests.Length ? a.chests[slot] : null;
            if (chest == null) return Error("ConcurrentAccessError");
            double left = (a.chestEnds[slot] - Now) / 1000.0;
            int cost = left < 300 ? 0 : (int)Math.Ceiling(Math.Min(left, (int)chest["crackingTime"]) / 60 * 0.14);
            if (cost > 0 && !forcibly) return Error("error", "ChestLocked");
            if (a.gold < cost) return Error("NotEnoughGold");
            a.gold -= cost;
            Grant(a, chest["reward"]);
            a.chests[slot] = null;
            a.chestEnds[slot] = 0;
            CurrencyBlock(a, sd);
            sd["rewardInfoJSON"] = chest["reward"].ToJsonString();
            ChestBlock(a, sd);
            SkillBlock(a, sd);
            CharactersBlock(a, sd);
            return null;
        }

        static JsonNode Good(string code)
        {
            return Data["goods"].AsArray().FirstOrDefault(g => (string)g["shortCode"] == code);
        }

        /// <summary>Goods with a currency cost; the others are Google Play products.</summary>
        static JsonObject BuyGood(Account a, string code, JsonObject sd)
        {
            var good = Good(code);
            int gold = (int?)good?["currencyCosts"]["Gold"] ?? 0, silver = (int?)good?["currencyCosts"]["Silver"] ?? 0;
            if (gold + silver == 0) return Error("error", "NotForSale");
            if (a.gold < gold) return Error("NotEnoughGold");
            if (a.silver < silver) return Error("NotEnoughSilver");
            a.gold -= gold;
            a.silver -= silver;
            sd["rewardInfoJSON"] = GiveBundle(a, good).ToJsonString();
            CurrencyBlock(a, sd);
            SkillBlock(a, sd);
            CharactersBlock(a, sd);
            return null;
        }

        /// <summary>Gives a good's bundle: currencies, cards, and bought chests opened at once.</summary>
        static JsonObject GiveBundle(Account a, JsonNode good)
        {
            var reward = Reward("shop");
            foreach (var item in good["bundledGoods"].AsArray())
            {
                string name = (string)item["shortCode"];
                var kind = ChestKind(name);
                for (int i = 0; i < (kind == null ? 1 : (int)item["qty"]); i++)
                {
                    if (kind == null)
                    {
                        Add(reward, name, (int)item["qty"]);
                        continue;
                    }
                    var chest = ChestReward(kind);
                    foreach (var g in chest["currencies"].AsArray().Concat(chest["VGoods"].AsArray()))
                        Add(reward, (string)g["name"], (int)g["quantity"]);
                }
            }
            Grant(a, reward);
            return reward;
        }

        static JsonObject GooglePurchase(Account a, JsonNode q, JsonObject reply)
        {
            string signedData = (string)q["signedData"];
            if (!GooglePlay.Billing.Verify((string)q["signature"], signedData) || !googlePurchases.Add(signedData)) return Error("verificationError", "1");
            var good = Good((string)JsonNode.Parse(signedData)["productId"]);
            if (good == null) return Error("error", "UnknownProduct");
            var added = new JsonObject();
            foreach (var c in GiveBundle(a, good)["currencies"].AsArray())
                added[(string)c["name"]] = ((int?)added[(string)c["name"]] ?? 0) + (int)c["quantity"];
            reply["currenciesAdded"] = added;
            return null;
        }

        static JsonObject ListGoods(JsonNode q, JsonObject reply)
        {
            var tags = q["tags"]?.AsArray().Select(t => (string)t).ToList();
            reply["virtualGoods"] = new JsonArray(Data["goods"].AsArray()
                .Where(g => tags == null || g["tags"].AsArray().Any(t => tags.Contains((string)t)))
                .Select(g => g.DeepClone()).ToArray());
            return null;
        }

        /// <summary>Answers at once; the match (or MatchNotFoundMessage) comes MatchmakingTime later unless cancelled.</summary>
        static JsonObject Matchmaking(Account a, JsonNode q, JsonObject sd)
        {
            a.searching = (string)q["action"] != "cancel" ? q : null;
            if (a.searching != null)
            {
                GS.Push(() =>
                {
                    if (a.searching != q) return null;
                    a.searching = null;
                    return FindsMatches ? MatchFound(a) : "{\"@class\":\".MatchNotFoundMessage\"}";
                }, MatchmakingTime);
            }
            sd["totalMatchesCount"] = a.matches;
            return null;
        }

        /// <summary>A character's passive ability from the character table: 0 max health, 1 max armor, 2 starting armor.</summary>
        internal static int CharacterValue(int type, int ability)
        {
            var abilities = Data["characters"].AsArray().First(c => (int)c["type"] == type)["typeInfo"]["passiveAbilities"].AsArray();
            return (int?)abilities.FirstOrDefault(x => (int)x["type"] == ability)?["quantityAbsolute"] ?? 0;
        }

        /// <summary>
        /// The match server's word that the match ended for a player (death or win): silver for the place, kills, time
        /// and damage, the rating change the league gives for the place, a chest for a high place if a slot is free,
        /// the tournament's stats. The player hears of the rating, currencies and chest slots, then of the result.
        /// </summary>
        internal static void MatchEnded(Participant player, int place, int kills, float lifeTime, int damage)
        {
            var a = Accounts.Find(x => x.id == player.Id);
            if (a == null) return;
            var m = Data["match"];
            var reward = Reward("match");
            var silver = reward["currencies"].AsArray();
            var placeSilver = m["places"].AsArray().FirstOrDefault(p => (int)p["place"] >= place);
            var parts = new[]
            {
                (placeSilver == null ? 0 : (int)placeSilver["silver"], (string)placeSilver?["comment"]),
                (kills * (int)m["silverPerKill"], "kills"),
                ((int)(lifeTime / 60) * (int)m["silverPerMinute"], "lifeTime"),
                (damage / 100 * (int)m["silverPer100Damage"], "damage"),
            };
            foreach (var (quantity, comment) in parts.Where(p => p.Item1 > 0))
            {
                silver.Add(new JsonObject { ["name"] = "Silver", ["quantity"] = quantity, ["comment"] = comment });
                a.silver += quantity;
            }

            var leagues = Leagues();
            var league = leagues[LeagueOf(a.rating)];
            var points = league["matchRewards"].AsArray().OrderBy(r => (int)r["place"]).FirstOrDefault(r => (int)r["place"] >= place);
            float rating = a.rating + (points == null ? 0 : (int)points["points"]);
            if (!(bool)league["canLose"]) rating = Math.Max(rating, (int)league["minPoints"]);
            rating = Math.Max(0, rating);
            float delta = rating - a.rating;
            a.rating = rating;
            // A league reached for the first time gives its chest, opened at once.
            JsonObject leagueReward = null;
            if (LeagueOf(rating) > a.maxLeague)
            {
                a.maxLeague = LeagueOf(rating);
                leagueReward = ChestReward(ChestKind((string)leagues[a.maxLeague]["rewardName"]));
                leagueReward["reason"] = "league";
                Grant(a, leagueReward);
            }

            string chestName = (string)m["chests"].AsArray().FirstOrDefault(c => (int)c["place"] >= place)?["name"];
            int slot = Array.IndexOf(a.chests, null);
            bool added = chestName != null && AddChest(a, chestName);
            var chest = added ? a.chests[slot] : new JsonObject();

            a.stats["total_kills_leaderboard"] = a.stats.GetValueOrDefault("total_kills_leaderboard") + kills;
            if (place == 1) a.stats["total_wins_leaderboard"] = a.stats.GetValueOrDefault("total_wins_leaderboard") + 1;
            if (a.weeklyId == Week) a.weeklyScore += kills * (int)Data["weeklyEvent"]["leaderboardWeights"][0] + (place == 1 ? (int)Data["weeklyEvent"]["leaderboardWeights"][1] : 0);

            var rank = new JsonObject();
            RatingBlock(a, rank, delta, leagueReward);
            var currencies = new JsonObject();
            CurrencyBlock(a, currencies);
            var slots = new JsonObject();
            ChestBlock(a, slots);
            Script("RatingSystemInfo", rank);
            Script("currenciesInfo", currencies);
            Script("chestSlots", slots);
            Script("MatchResultMessage", new JsonObject
            {
                ["rewardInfoJSON"] = reward.ToJsonString(),
                ["place"] = place,
                ["killsCount"] = kills,
                ["lifeTime"] = lifeTime,
                ["damage"] = damage,
                ["chestInfoJSON"] = chest.ToJsonString(),
                ["allSlotsBusy"] = chestName != null && !added,
            });
        }

        /// <summary>Every rank's leagues, in order.</summary>
        static List<JsonNode> Leagues()
        {
            return Data["rating"]["ranksInfo"].AsArray().SelectMany(r => r["leagues"].AsArray()).ToList();
        }

        static int LeagueOf(float rating)
        {
            return Leagues().FindLastIndex(l => rating >= (int)l["minPoints"]);
        }

        static void Script(string code, JsonObject data)
        {
            string json = new JsonObject { ["@class"] = ".ScriptMessage", ["extCode"] = code, ["data"] = data }.ToJsonString();
            GS.Push(() => json, 0);
        }

        static string MatchFound(Account a)
        {
            a.matches++;
            var match = new Match("match" + (MatchServer.Matches.Count + 1));
            MatchServer.Matches.Add(match);
            var player = match.Add(a.id, a.displayName, a.character);
            for (int i = 2; i <= PlayersPerMatch; i++) match.Add("opponent" + i, "Player" + i, random.Next(a.bought.Length));
            return new JsonObject
            {
                ["@class"] = ".MatchFoundMessage",
                ["matchId"] = match.Id,
                ["host"] = MatchServer.Host,
                ["port"] = MatchServer.Port,
                ["accessToken"] = player.AccessToken,
                ["participants"] = new JsonArray(match.Participants.Select(p => (JsonNode)new JsonObject
                {
                    ["id"] = p.Id, ["peerId"] = p.PeerId, ["displayName"] = p.DisplayName,
                }).ToArray()),
                ["scriptData"] = new JsonObject
                {
                    ["characterTypes"] = new JsonArray(match.Participants.Select(p => (JsonNode)p.CharacterType).ToArray()),
                },
            }.ToJsonString();
        }
    }
}
