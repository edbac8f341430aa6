// Part of the stand-in for the game's server: the user commands (POST /api/<command>, JSON body).
// One account's state per uid in memory, kept in the data folder between runs; prices and rewards
// from the data tables; each answer is {result:true, data} with the whole account in the shape
// that the client's User and UserNovel read, or {result:false, code[, data]} with the client's
// error codes (src/ErrorCode.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NovelServer
{
    public static partial class GameServer
    {
        /// <summary>The client's error codes that these commands answer.</summary>
        enum Code
        {
            Fail = 1, Unauthorized = 100, InvalidToken = 101, AlreadyLinkedAccount = 105,
            InvalidNovel = 200, InvalidEpisode = 201, InvalidCharacter = 202, InvalidItem = 203, InvalidBranch = 205, InvalidReadline = 206,
            NovelNotOpen = 300, EpisodeNotOpen = 301, ItemAlreadyOpen = 305, LackOfDiamond = 401, LackOfHeart = 402,
            AlreadyItemPurchased = 500, AlreadyConfirmed = 502, InvalidProduct = 503, InvalidPurchaseToken = 504, EventItemWrongTime = 505,
            RewardNotOpen = 600, RewardAlreadyGiven = 601,
        }

        sealed class Refused : Exception
        {
            public readonly Code Code;
            public readonly JObject AnswerData;
            public Refused(Code code, JObject data = null) { Code = code; AnswerData = data; }
        }

        sealed class Account
        {
            public string Uid;
            public int Heart, Diamond;
            public DateTime? NextHeart;
            public DateTime LastLogin;
            public Dictionary<string, string> Links = new Dictionary<string, string>();
            public HashSet<string> Coupons = new HashSet<string>();
            public JObject Policies = new JObject { ["PolicyService"] = 0, ["PolicyPrivacy"] = 0, ["PolicyPrivacyConsignment"] = 0, ["PolicyNightPush"] = 0 };
            public JObject RewardHistory = new JObject(), EventPurchases = new JObject(), Novels = new JObject();
        }

        /// <summary>Every account, with the sessions, the social tokens and device ids that lead to
        /// them, and the purchase tokens confirmed.</summary>
        sealed class Users
        {
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> Sessions = new Dictionary<string, string>(), Socials = new Dictionary<string, string>(), Guests = new Dictionary<string, string>();
            public HashSet<string> Confirmed = new HashSet<string>();
            public int LastUid = 1000;
        }

        /// <summary>Added to the server's clock, so that a test can move the heart timer.</summary>
        public static TimeSpan ClockShift;
        static DateTime Now => DateTime.Now + ClockShift;

        static Users users = new Users();
        /// <summary>The users outlive a run in the data folder, so that a second run finds its account.</summary>
        static string UsersPath => Path.Combine(UnityEngine.Application.dataFolder, "server-users.json");

        static void LoadUsers()
        {
            ClockShift = TimeSpan.Zero;
            users = File.Exists(UsersPath) ? JsonConvert.DeserializeObject<Users>(File.ReadAllText(UsersPath)) : new Users();
        }

        static partial void AddUserCommands(Dictionary<string, Func<Call, JToken>> commands)
        {
            var handlers = new Dictionary<string, Func<Account, JObject, JObject>>
            {
                ["loginWithGuest"] = LoginWithGuest, ["loginWithSocial"] = LoginWithSocial,
                ["logoutFromSocial"] = (u, p) => { Unlink(u, (string)p["platform"]); return State(u); },
                ["withdrawUser"] = Withdraw, ["agreeToPolicies"] = AgreeToPolicies,
                ["requestLoginReward"] = (u, p) => State(u), ["autoUpdateHeart"] = (u, p) => State(u),
                ["openNovel"] = OpenNovel, ["openEpisode"] = OpenEpisode, ["updateReadLine"] = UpdateReadLine,
                ["selectBranch"] = SelectBranch, ["selectSecretBranch"] = SelectBranch, ["endEpisode"] = EndEpisode,
                ["resetEpisode"] = ResetEpisode, ["resetNovel"] = ResetNovel, ["changeCharacterName"] = ChangeCharacterName,
                ["equipItem"] = EquipItem, ["unequipItem"] = UnequipItem, ["buyItem"] = BuyItem,
                ["useCoupon"] = UseCoupon, ["requestEventReward"] = RequestEventReward,
                ["confirmGooglePurchase"] = (u, p) => ConfirmPurchase(u, p, "GoogleProductId", "purchaseToken"),
                ["confirmApplePurchase"] = (u, p) => ConfirmPurchase(u, p, "AppleProductId", "receipt"),
            };
            foreach (var handler in handlers)
            {
                var login = handler.Key.StartsWith("loginWith");
                commands[handler.Key] = call => UserCall(call, handler.Value, login);
            }
        }

        /// <summary>Finds the session's account (logins may come without one), runs the command and
        /// answers it; the hearts due by now are given first.</summary>
        static JToken UserCall(Call call, Func<Account, JObject, JObject> handler, bool login)
        {
            try
            {
                var p = JObject.Parse(call.Body);
                Account user = null;
                var session = (string)p["sessionToken"];
                if (session != null && !(users.Sessions.TryGetValue(session, out var uid) && users.Accounts.TryGetValue(uid, out user)))
                    throw new Refused(Code.InvalidToken);
                if (user == null && !login) throw new Refused(Code.Unauthorized);
                if (user != null) Recharge(user);
                var data = handler(user, p);
                File.WriteAllText(UsersPath, JsonConvert.SerializeObject(users));
                return new JObject { ["result"] = true, ["data"] = data };
            }
            catch (Exception e)
            {
                var refused = e as Refused;
                if (refused == null)
                {
                    Console.Error.WriteLine("[Server] " + e.Message);
                    refused = new Refused(Code.Fail);
                }
                var answer = new JObject { ["result"] = false, ["code"] = (int)refused.Code };
                if (refused.AnswerData != null) answer["data"] = refused.AnswerData;
                return answer;
            }
        }

        // ---- tables ----

        static JArray Rows(string tableId)
        {
            var path = TablePath(tableId);
            return File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
        }

        static JObject Find(string tableId, object index)
        {
            return Rows(tableId).OfType<JObject>().FirstOrDefault(r => (string)r["Index"] == Convert.ToString(index));
        }

        static JObject Row(string tableId, object index, Code missing) { return Find(tableId, index) ?? throw new Refused(missing); }

        static int Config(string key) { return int.Parse((string)Row("Config", key, Code.Fail)["Value"]); }

        static List<int> Indexes(string list)
        {
            return (list ?? "").Split(',').Where(s => int.TryParse(s, out _)).Select(int.Parse).ToList();
        }

        // ---- the account ----

        static JObject State(Account u)
        {
            return new JObject
            {
                ["uid"] = u.Uid, ["heart"] = u.Heart, ["diamond"] = u.Diamond,
                ["nextHeartChargeDate"] = u.NextHeart?.ToString("o") ?? "",
                ["facebookLinked"] = u.Links.ContainsKey("Facebook"), ["googleLinked"] = u.Links.ContainsKey("Google"), ["naverLinked"] = u.Links.ContainsKey("Naver"),
                ["policies"] = u.Policies.DeepClone(), ["rewardHistory"] = u.RewardHistory.DeepClone(),
                ["eventPurchases"] = u.EventPurchases.DeepClone(), ["novels"] = u.Novels.DeepClone(),
            };
        }

        /// <summary>A heart per HeartChargeTime minutes up to MaxRechargeHeart; the timer runs while
        /// hearts are short.</summary>
        static void Recharge(Account u)
        {
            int max = Config("MaxRechargeHeart");
            var step = TimeSpan.FromMinutes(Config("HeartChargeTime"));
            while (u.Heart < max && u.NextHeart <= Now)
            {
                u.Heart++;
                u.NextHeart += step;
            }
            if (u.Heart >= max) u.NextHeart = null;
            else if (u.NextHeart == null) u.NextHeart = Now + step;
        }

        static void Spend(Account u, int diamond, int heart)
        {
            if (u.Diamond < diamond) throw new Refused(Code.LackOfDiamond);
            if (u.Heart < heart) throw new Refused(Code.LackOfHeart);
            u.Diamond -= diamond;
            u.Heart -= heart;
            Recharge(u);
        }

        static Account NewAccount()
        {
            var u = new Account { Uid = "u" + ++users.LastUid, Heart = Config("MaxRechargeHeart") };
            users.Accounts[u.Uid] = u;
            return u;
        }

        static JObject Login(Account u)
        {
            var token = Guid.NewGuid().ToString("N");
            users.Sessions[token] = u.Uid;
            u.LastLogin = Now;
            var state = State(u);
            state["sessionToken"] = token;
            return state;
        }

        /// <summary>The device's guest account, or a new one once that account is linked or gone.</summary>
        static JObject LoginWithGuest(Account current, JObject p)
        {
            var duid = (string)p["duid"] ?? throw new Refused(Code.Fail);
            if (!(users.Guests.TryGetValue(duid, out var uid) && users.Accounts.TryGetValue(uid, out var u) && u.Links.Count == 0))
            {
                u = NewAccount();
                users.Guests[duid] = u.Uid;
            }
            return Login(u);
        }

        /// <summary>Without setLink: logs in as the account of that social token (a new one if none).
        /// soft links the token to the session's account unless another holds it (AlreadyLinkedAccount,
        /// with that account's last login); hard takes it over.</summary>
        static JObject LoginWithSocial(Account current, JObject p)
        {
            var platform = (string)p["platform"];
            var token = (string)p["authToken"];
            if (string.IsNullOrEmpty(token) || !new[] { "Facebook", "Google", "Naver" }.Contains(platform)) throw new Refused(Code.InvalidToken);
            var key = platform + ":" + token;
            users.Accounts.TryGetValue(users.Socials.GetValueOrDefault(key) ?? "", out var owner);
            var setLink = (string)p["setLink"];
            if (setLink == null)
            {
                if (owner == null) Link(owner = NewAccount(), platform, token);
                return Login(owner);
            }
            if (current == null) throw new Refused(Code.Unauthorized);
            if (owner != null && owner != current)
            {
                if (setLink != "hard") throw new Refused(Code.AlreadyLinkedAccount, new JObject { ["lastLoginDate"] = owner.LastLogin.ToString("yyyy-MM-dd HH:mm:ss") });
                Unlink(owner, platform);
            }
            Link(current, platform, token);
            return State(current);
        }

        static void Link(Account u, string platform, string token)
        {
            Unlink(u, platform);
            u.Links[platform] = token;
            users.Socials[platform + ":" + token] = u.Uid;
        }

        static void Unlink(Account u, string platform)
        {
            if (platform != null && u.Links.Remove(platform, out var token)) users.Socials.Remove(platform + ":" + token);
        }

        static JObject Withdraw(Account u, JObject p)
        {
            foreach (var platform in u.Links.Keys.ToList()) Unlink(u, platform);
            foreach (var session in users.Sessions.Where(s => s.Value == u.Uid).Select(s => s.Key).ToList()) users.Sessions.Remove(session);
            users.Accounts.Remove(u.Uid);
            return new JObject();
        }

        static JObject AgreeToPolicies(Account u, JObject p)
        {
            var agreements = p["agreements"] as JObject ?? throw new Refused(Code.Fail);
            foreach (var policy in new[] { "PolicyService", "PolicyPrivacy", "PolicyPrivacyConsignment" })
                u.Policies[policy] = (bool?)agreements[policy] == true ? Config(policy) : 0;
            u.Policies["PolicyNightPush"] = (bool?)agreements["PolicyNightPush"] == true ? 1 : 0;
            return State(u);
        }

        // ---- novels ----

        static int Int(JObject p, string key) { return (int?)p[key] ?? 0; }

        static JObject Novel(Account u, JObject p)
        {
            return u.Novels[Int(p, "novelIndex").ToString()] as JObject ?? throw new Refused(Code.NovelNotOpen);
        }

        static JObject Character(JObject novel, int index)
        {
            return novel["characters"][index.ToString()] as JObject ?? throw new Refused(Code.InvalidCharacter);
        }

        /// <summary>A novel as first opened: its characters (Type 1 and 2) with their starting love,
        /// names and outfit.</summary>
        static JObject NewNovel(int index)
        {
            var novel = new JObject
            {
                ["state"] = 1, ["readLine"] = 0, ["readEpisodeIndex"] = 0, ["nextEpisodeIndex"] = 0, ["readEpisodeStartLine"] = 0,
                ["lastOpenDate"] = Now.ToString("yyyy-MM-dd HH:mm:ss"), ["episodes"] = new JObject(), ["characters"] = new JObject(),
                ["items"] = new JArray(), ["gallery"] = new JArray(), ["selectedBranches"] = new JObject(),
            };
            foreach (JObject c in Rows("Character_" + index).Where(c => (int)c["Type"] <= 2))
            {
                novel["characters"][(string)c["Index"]] = new JObject
                {
                    ["love"] = c["LoveStart"], ["firstName"] = c["FirstName"], ["lastName"] = c["LastName"], ["equippedItems"] = new JObject(),
                };
                foreach (var (slot, item) in new[] { ("1", (int)c["StartHair"]), ("100", (int)c["StartWear"]) })
                    if (item > 0)
                    {
                        novel["characters"][(string)c["Index"]]["equippedItems"][slot] = item;
                        GiveItem(novel, index, item);
                    }
            }
            return novel;
        }

        static JObject OpenedNovel(Account u, int index)
        {
            Row("NovelList", index, Code.InvalidNovel);
            var key = index.ToString();
            if (u.Novels[key] == null) u.Novels[key] = NewNovel(index);
            return (JObject)u.Novels[key];
        }

        static JObject OpenNovel(Account u, JObject p)
        {
            OpenedNovel(u, Int(p, "novelIndex"))["lastOpenDate"] = Now.ToString("yyyy-MM-dd HH:mm:ss");
            return State(u);
        }

        /// <summary>An opened episode stays open for free; else its previous episode must be finished
        /// and it costs its diamonds, or its hearts when it asks no diamonds. A story episode becomes
        /// the one being read.</summary>
        static JObject OpenEpisode(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int index = Int(p, "episodeIndex");
            var episode = Row("Episode_" + Int(p, "novelIndex"), index, Code.InvalidEpisode);
            if (novel["episodes"][index.ToString()] == null)
            {
                var before = (int)episode["OpenEpisode"];
                if (before > 0 && (int?)novel["episodes"][before.ToString()]?["state"] != 2
                    || DateTime.TryParse((string)episode["ReleaseDate"], out var release) && release > Now)
                    throw new Refused(Code.EpisodeNotOpen);
                int diamond = (int)episode["OpenDiamond"];
                Spend(u, diamond, diamond > 0 ? 0 : (int)episode["OpenHeart"]);
                novel["episodes"][index.ToString()] = new JObject { ["rewared"] = false, ["state"] = 1 };
            }
            if ((int)episode["Type"] == 1)
            {
                novel["readEpisodeIndex"] = index;
                novel["nextEpisodeIndex"] = 0;
            }
            return State(u);
        }

        static JObject UpdateReadLine(Account u, JObject p)
        {
            var novel = Novel(u, p);
            if (Int(p, "readLine") < 0) throw new Refused(Code.InvalidReadline);
            novel["readLine"] = Int(p, "readLine");
            return State(u);
        }

        /// <summary>The choice among the rows of its group (the server draws one when none is named or
        /// the row is a reward draw, 111): its price (once), love change, item (EQUIP) or picture (GALLERY).</summary>
        static JObject SelectBranch(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int novelIndex = Int(p, "novelIndex"), group = Int(p, "novelGroup"), index = Int(p, "branchIndex");
            var rows = Rows("Branch_" + novelIndex).OfType<JObject>().Where(r => (int)r["NovelGroup"] == group).ToList();
            var branch = index > 0 ? rows.FirstOrDefault(r => (int)r["Index"] == index) : null;
            if (index > 0 ? branch == null : rows.Count == 0) throw new Refused(Code.InvalidBranch);
            if (branch == null || (int)branch["Type"] == 111) branch = rows[new Random().Next(rows.Count)];
            var chosen = novel["selectedBranches"][group.ToString()] as JArray;
            var cmd = ((string)branch["Cmd"] ?? "").ToUpperInvariant();
            // A choice bought before, or an outfit already owned, is free again.
            var owned = cmd == "EQUIP" && Owns(novel, (int)branch["Param"]);
            Spend(u, owned || chosen != null && chosen.Any(c => (int)c == (int)branch["Index"]) ? 0 : (int)branch["Price"], 0);
            if ((int)branch["LoveTargetIndex"] > 0)
                AddLove(novel, (int)branch["LoveTargetIndex"], (int)branch["LoveTargetValue"]);
            var target = (int?)p["equipTargetIndex"]?["characterIndex"] ?? (int)branch["TargetIndex"];
            switch (cmd)
            {
                case "EQUIP":
                    GiveItem(novel, novelIndex, (int)branch["Param"]);
                    if (target > 0) Equip(novel, novelIndex, target, (int)branch["Param"]);
                    break;
                case "GALLERY":
                    var gallery = (JArray)novel["gallery"];
                    if (!gallery.Any(g => (int)g == (int)branch["Param"])) gallery.Add((int)branch["Param"]);
                    break;
            }
            if (chosen == null) novel["selectedBranches"][group.ToString()] = chosen = new JArray();
            chosen.Add((int)branch["Index"]);
            return State(u);
        }

        static void AddLove(JObject novel, int character, int love)
        {
            if (novel["characters"][character.ToString()] is JObject c) c["love"] = (int)c["love"] + love;
        }

        /// <summary>Finishes the episode (its end reward once, EpisodeEndReward diamonds and its
        /// ItemReward) and moves the reading to the next episode's line; none next completes the novel.</summary>
        static JObject EndEpisode(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int novelIndex = Int(p, "novelIndex"), next = Int(p, "nextEpisodeIndex");
            var episode = Row("Episode_" + novelIndex, Int(p, "episodeIndex"), Code.InvalidEpisode);
            var state = novel["episodes"][(string)episode["Index"]] as JObject ?? throw new Refused(Code.EpisodeNotOpen);
            state["state"] = 2;
            if (!(bool)state["rewared"])
            {
                state["rewared"] = true;
                u.Diamond += Config("EpisodeEndReward");
                if ((int)episode["ItemReward"] > 0) GiveItem(novel, novelIndex, (int)episode["ItemReward"]);
            }
            if (next > 0)
            {
                novel["readEpisodeIndex"] = novel["nextEpisodeIndex"] = next;
                novel["readLine"] = novel["readEpisodeStartLine"] = Int(p, "moveLine");
            }
            else novel["state"] = 2;
            return State(u);
        }

        /// <summary>For ResetEpisodeHeart hearts the reading goes back to the episode's first line.</summary>
        static JObject ResetEpisode(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int index = Int(p, "episodeIndex");
            if (novel["episodes"][index.ToString()] == null) throw new Refused(Code.EpisodeNotOpen);
            Spend(u, 0, Config("ResetEpisodeHeart"));
            var lines = Rows("Novel_" + Int(p, "novelIndex")).Where(r => (int)r["EpisodeIndex"] == index).Select(r => (int)r["Index"]).ToList();
            novel["readEpisodeIndex"] = index;
            novel["nextEpisodeIndex"] = 0;
            novel["readLine"] = novel["readEpisodeStartLine"] = lines.Count > 0 ? lines.Min() : 0;
            return State(u);
        }

        /// <summary>For ResetAllHeart hearts the novel starts over as first opened.</summary>
        static JObject ResetNovel(Account u, JObject p)
        {
            Novel(u, p);
            Spend(u, 0, Config("ResetAllHeart"));
            u.Novels[Int(p, "novelIndex").ToString()] = NewNovel(Int(p, "novelIndex"));
            return State(u);
        }

        static JObject ChangeCharacterName(Account u, JObject p)
        {
            var character = Character(Novel(u, p), Int(p, "characterIndex"));
            foreach (var name in new[] { "firstName", "lastName" })
                if (!string.IsNullOrEmpty((string)p[name])) character[name] = p[name];
            return State(u);
        }

        // ---- items ----

        static JObject Item(int novelIndex, int item) { return Row("Item_" + novelIndex, item, Code.InvalidItem); }

        static bool Owns(JObject novel, int item) { return novel["items"].Any(i => (int)i == item); }

        /// <summary>An item of the table not owned yet is added, with its love (AbilityType 1) to its
        /// character.</summary>
        static void GiveItem(JObject novel, int novelIndex, int index)
        {
            var item = Find("Item_" + novelIndex, index);
            if (item == null || Owns(novel, index)) return;
            ((JArray)novel["items"]).Add(index);
            if ((int)item["AbilityType"] == 1) AddLove(novel, (int)item["CharacterIndex"], (int)item["AbilityValue"]);
        }

        /// <summary>Puts the item in its slot (a set, slot 0, puts each of its items), taking it off
        /// whoever wore it.</summary>
        static void Equip(JObject novel, int novelIndex, int character, int index)
        {
            var item = Item(novelIndex, index);
            var slot = (string)item["Slot"];
            if (slot == "0")
            {
                foreach (var sub in Indexes((string)item["SubArray"]))
                {
                    GiveItem(novel, novelIndex, sub);
                    Equip(novel, novelIndex, character, sub);
                }
                return;
            }
            var wearer = Character(novel, character);
            foreach (JProperty c in novel["characters"])
                if ((int?)c.Value["equippedItems"][slot] == index) ((JObject)c.Value["equippedItems"]).Remove(slot);
            wearer["equippedItems"][slot] = index;
        }

        static JObject BuyItem(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int novelIndex = Int(p, "novelIndex"), index = Int(p, "itemIndex");
            if (Owns(novel, index)) throw new Refused(Code.ItemAlreadyOpen);
            Spend(u, (int)Item(novelIndex, index)["Price"], 0);
            GiveItem(novel, novelIndex, index);
            return State(u);
        }

        /// <summary>An item not owned yet is bought at its price first.</summary>
        static JObject EquipItem(Account u, JObject p)
        {
            var novel = Novel(u, p);
            int novelIndex = Int(p, "novelIndex"), index = Int(p, "itemIndex");
            Character(novel, Int(p, "characterIndex"));
            if (!Owns(novel, index))
            {
                Spend(u, (int)Item(novelIndex, index)["Price"], 0);
                GiveItem(novel, novelIndex, index);
            }
            Equip(novel, novelIndex, Int(p, "characterIndex"), index);
            return State(u);
        }

        static JObject UnequipItem(Account u, JObject p)
        {
            var novel = Novel(u, p);
            var slot = (string)Item(Int(p, "novelIndex"), Int(p, "itemIndex"))["Slot"];
            var equipped = (JObject)Character(novel, Int(p, "characterIndex"))["equippedItems"];
            if ((int?)equipped[slot] == Int(p, "itemIndex")) equipped.Remove(slot);
            return State(u);
        }

        // ---- rewards and purchases ----

        /// <summary>Gives a coupon's or reward event's freeHeart, freeDiamond and the items of
        /// itemIndexArray in novelIndex; answers what was given.</summary>
        static JObject Give(Account u, JObject row)
        {
            var reward = new JObject { ["heart"] = row["freeHeart"], ["diamond"] = row["freeDiamond"], ["novels"] = new JObject() };
            u.Heart += (int)row["freeHeart"];
            u.Diamond += (int)row["freeDiamond"];
            int novelIndex = (int)row["novelIndex"];
            var items = Indexes((string)row["itemIndexArray"]);
            if (novelIndex > 0 && items.Count > 0)
            {
                var novel = OpenedNovel(u, novelIndex);
                foreach (var item in items) GiveItem(novel, novelIndex, item);
                reward["novels"][novelIndex.ToString()] = new JObject { ["items"] = new JArray(items) };
            }
            return reward;
        }

        static JObject UseCoupon(Account u, JObject p)
        {
            var coupon = Row("Coupon", (string)p["couponId"] ?? "", Code.RewardNotOpen);
            if (!u.Coupons.Add((string)coupon["Index"])) throw new Refused(Code.RewardAlreadyGiven);
            var reward = Give(u, coupon);
            var state = State(u);
            state["couponReward"] = reward;
            return state;
        }

        /// <summary>A reward event in its time window, once, or once a day when repeated.</summary>
        static JObject RequestEventReward(Account u, JObject p)
        {
            var id = (string)p["eventID"] ?? "";
            var row = Rows("RewardEvent").OfType<JObject>().FirstOrDefault(r => (string)r["eventID"] == id);
            if (row == null || !(DateTime.Parse((string)row["startDate"]) <= Now && Now <= DateTime.Parse((string)row["endDate"])))
                throw new Refused(Code.RewardNotOpen);
            var days = u.RewardHistory[id] as JArray ?? new JArray();
            var today = Now.ToString("yyyy-MM-dd");
            if (days.Count > 0 && (!(bool)row["repeated"] || days.Any(d => (string)d == today))) throw new Refused(Code.RewardAlreadyGiven);
            Give(u, row);
            days.Add(today);
            u.RewardHistory[id] = days;
            return State(u);
        }

        /// <summary>A store purchase, each token once and only one that the stand-in store issued: its
        /// pack's hearts and diamonds; an event pack only in an event group on time that sells it, and
        /// once when not repurchasable.</summary>
        static JObject ConfirmPurchase(Account u, JObject p, string productField, string tokenField)
        {
            var productId = (string)p["productId"];
            var shop = Rows("Shop").OfType<JObject>().FirstOrDefault(r => (string)r[productField] == productId) ?? throw new Refused(Code.InvalidProduct);
            var token = (string)p[tokenField];
            if (!UnityEngine.Purchasing.StandInStore.Current.Issued(token)) throw new Refused(Code.InvalidPurchaseToken);
            if (users.Confirmed.Contains(token)) throw new Refused(Code.AlreadyConfirmed);
            var shopIndex = (int)shop["Index"];
            if ((int)shop["ItemType"] == 3)
            {
                var group = Row("EventGroup", Int(p, "groupIndex"), Code.EventItemWrongTime);
                if (!Indexes((string)group["ShopIndex"]).Contains(shopIndex)
                    || !(DateTime.Parse((string)group["StartDate"]) <= Now && Now < DateTime.Parse((string)group["EndDate"])))
                    throw new Refused(Code.EventItemWrongTime);
                var bought = u.EventPurchases[(string)group["Index"]] as JArray ?? new JArray();
                if ((int)shop["Repurchase"] == 0 && bought.Any(b => (int)b == shopIndex)) throw new Refused(Code.AlreadyItemPurchased);
                bought.Add(shopIndex);
                u.EventPurchases[(string)group["Index"]] = bought;
            }
            users.Confirmed.Add(token);
            u.Diamond += (int)shop["PaidDiamond"] + (int)shop["FreeDiamond"];
            u.Heart += (int)shop["PaidHeart"] + (int)shop["FreeHeart"];
            return State(u);
        }
    }
}
