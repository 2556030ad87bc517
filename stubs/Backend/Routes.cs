// Stands in for the game's server: the routes the game calls (paths without the Endpoint), each answered from the users' state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public sealed partial class GameServer
    {
        public const int SpinCost = 1000;

        // The game's GameBoost and GiftTypes values.
        public const int ExtraMoves = 1, LargeBucket = 2, ExtendedGuide = 3, TwoBalls = 4, TwoNuts = 5;
        private const int GiftDust = 1, GiftLives = 2, GiftMoves = 3, GiftBody = 4, GiftHead = 5;

        /// <summary>
        /// ProductFactory's items by ItemID: what is granted, the coin price, the quantity (for an
        /// outfit, its head or body id), and the boost.
        /// </summary>
        private static readonly Dictionary<int, (string Kind, int Cost, int Quantity, int Boost)> Products = new Dictionary<int, (string, int, int, int)>
        {
            [1] = ("Pack", 19, 1, 0), [2] = ("Pack", 55, 3, 0), [3] = ("Pack", 79, 5, 0),
            [33] = ("Boost", 10, 1, ExtraMoves), [31] = ("Boost", 8, 1, LargeBucket), [32] = ("Boost", 6, 1, ExtendedGuide),
            [36] = ("Boost", 5, 1, TwoBalls), [35] = ("Boost", 10, 1, TwoNuts),
            [30] = ("Lives", 6, 1, 0), [34] = ("Lives", 18, 5, 0),
            [50] = ("Dust", 5, 1000, 0), [51] = ("Dust", 10, 2000, 0), [52] = ("Dust", 15, 5000, 0),
            [101] = ("Head", 99, 3, 0), [100] = ("Head", 140, 1, 0), [102] = ("Head", 180, 17, 0), [103] = ("Head", 180, 18, 0),
            [201] = ("Body", 220, 3, 0), [200] = ("Body", 180, 1, 0), [202] = ("Body", 180, 17, 0), [203] = ("Body", 180, 18, 0),
            [300] = ("Moves", 12, 3, 0), [301] = ("Moves", 19, 3, 0), [302] = ("Moves", 30, 3, 0), [303] = ("Moves", 50, 3, 0),
        };

        /// <summary>
        /// The coin packs of StoreFront, bought as "flowerpop.coins.N" (or with the "android." prefix).
        /// </summary>
        private static readonly int[] CoinPacks = { 40, 120, 220, 700, 1500 };

        private static readonly object Ok = new { };

        /// <summary>Set by tests only: Google coin purchases are then paid.</summary>
        public static bool TestPurchasesSucceed;

        private readonly List<UserState> users = new List<UserState>();
        private readonly Dictionary<string, UserState> byUniqueId = new Dictionary<string, UserState>();
        private readonly Dictionary<string, UserState> tokens = new Dictionary<string, UserState>();
        private readonly List<Gift> gifts = new List<Gift>();
        private readonly HashSet<string> transactions = new HashSet<string>();
        private readonly SlotSpin slot = new SlotSpin();
        private long lastGiftId;

        private void AddRoutes()
        {
            routes["User/AuthenticateMobileUser"] = (u, b) => Authenticate((string)b["UniqueId"], null);
            routes["User/AuthenticateFacebookMobileUser"] = (u, b) => Authenticate((string)b["UniqueId"], (string)b["FacebookId"]);
            routes["User/AuthenticateFacebookUser"] = (u, b) => Authenticate((string)b["UniqueId"], (string)b["UniqueId"]);
            routes["User/DisconnectFacebookMobileUser"] = (u, b) => { u.FacebookId = null; return Ok; };
            routes["User/GetUserInfo"] = (u, b) => u.Info();
            routes["User/UpdatePushToken"] = (u, b) => { u.AndroidPushToken = (string)b["AndroidPushToken"]; return Ok; };
            routes["User/ClaimDailyBonus"] = (u, b) => u.ClaimDailyBonus() ? Ok : Fail(400, "daily bonus already claimed");
            routes["User/GetAvatars"] = (u, b) => new { u.Head, u.Body, u.Extra };
            routes["User/UpdateAvatar"] = (u, b) =>
            {
                u.AvatarTexture = (int)b["AvatarTexture"];
                u.AvatarHead = (int)b["AvatarHead"];
                u.AvatarBody = (int)b["AvatarBody"];
                u.AvatarExtra = (int)b["AvatarExtra"];
                return Ok;
            };

            routes["Social/GetFriendsInfoFacebook"] = (u, b) =>
            {
                List<string> ids = Ids(b["FriendsId"]).Select(t => (string)t).ToList();
                return new
                {
                    Friends = users.Where(f => f.FacebookId != null && ids.Contains(f.FacebookId)).Select(f => new
                    {
                        LevelNumber = f.CurrentLevel, f.FlowerDust, f.FacebookId, f.UserId, f.AvatarTexture, f.AvatarHead, f.AvatarBody, f.AvatarExtra
                    })
                };
            };
            routes["Social/SetUserFacebookInfo"] = (u, b) => { u.Name = (string)b["Name"]; u.FacebookId = (string)b["FacebookId"]; return Ok; };
            routes["social/BeatAFriend"] = (u, b) => Ok;
            routes["Social/GetFriendsLevelStatsByLevelAndId"] = (u, b) =>
            {
                int level = (int)b["LevelId"];
                List<long> ids = Ids(b["FriendsId"]).Select(t => (long)t).Append(u.UserId).ToList();
                return new
                {
                    LevelId = level,
                    Scores = users.Where(f => ids.Contains(f.UserId) && f.Levels.ContainsKey(level))
                        .Select(f => new { f.UserId, f.FacebookId, Username = f.Name, f.Levels[level].Score, f.Levels[level].Stars })
                        .OrderByDescending(s => s.Score)
                };
            };

            routes["Social/SendGift"] = (u, b) => Send(u, b, false);
            routes["Social/SendRequest"] = (u, b) => Send(u, b, true);
            routes["Social/GetPendingGifts"] = (u, b) => new
            {
                Gifts = gifts.Where(g => g.To == u.UserId && !g.IsRequest).Select(g => new { g.GiftId, g.From, g.GiftType, g.GiftValue }).ToList()
            };
            routes["Social/GetPendingRequests"] = (u, b) =>
            {
                List<Gift> mine = gifts.Where(g => g.To == u.UserId && g.IsRequest).ToList();
                gifts.RemoveAll(mine.Contains);
                return new { Gifts = mine.Select(g => new { g.GiftId, g.From, g.GiftType }) };
            };
            routes["Social/AssignTemplateGift"] = (u, b) =>
            {
                Gift gift = gifts.Find(g => g.GiftId == (long)b["GiftId"] && g.To == u.UserId && !g.IsRequest);
                if (gift == null || !users.Any(f => f.UserId == (long)b["Recipient"]))
                {
                    return Fail(400, "unknown gift or recipient");
                }
                gift.From = u.UserId;
                gift.To = (long)b["Recipient"];
                return Ok;
            };
            routes["Social/AcceptGift"] = (u, b) =>
            {
                Gift gift = gifts.Find(g => g.GiftId == (long)b["GiftId"] && g.To == u.UserId && !g.IsRequest);
                if (gift == null)
                {
                    return Fail(400, "unknown gift");
                }
                gifts.Remove(gift);
                switch (gift.GiftType)
                {
                    case GiftDust: u.FlowerDust += gift.GiftValue; break;
                    case GiftLives: u.ChangeLives(gift.GiftValue); break;
                    case GiftMoves: u.AddBoost(ExtraMoves, gift.GiftValue); break;
                    case GiftBody: UserState.Own(u.Body, gift.GiftValue); break;
                    case GiftHead: UserState.Own(u.Head, gift.GiftValue); break;
                }
                return new { gift.GiftType, gift.GiftValue };
            };

            routes["shop/PurchaseItem"] = (u, b) => Purchase(u, (int)b["ItemId"], false);
            routes["shop/PurchaseDust"] = (u, b) => Purchase(u, (int)b["ItemId"], true);
            // No payment is taken here, so coin purchases answer unpaid; Google's pay only when a test sets TestPurchasesSucceed.
            routes["shop/PurchaseCoinsSweet"] = (u, b) => new { TransactionId = (string)b["TransactionId"], ResponseValue = -1, u.Coins };
            routes["shop/PurchaseCoinsGoogle"] = (u, b) =>
            {
                string item = (string)b["ItemId"], transaction = (string)b["TransactionId"];
                if (!TestPurchasesSucceed)
                {
                    return new { TransactionId = transaction, ResponseValue = -1, u.Coins };
                }
                if (!string.IsNullOrEmpty(transaction) && !transactions.Add(transaction))
                {
                    return Fail(400, "duplicatetransactionexception");
                }
                int coins = CoinPacks.FirstOrDefault(n => item == "flowerpop.coins." + n || item == "android.flowerpop.coins." + n);
                u.Coins += coins;
                return new { TransactionId = transaction, ResponseValue = coins > 0 ? coins : -1, u.Coins };
            };

            routes["slot/Spin"] = (u, b) => u.FlowerDust < SpinCost ? Fail(400, "insufficient flower dust") : slot.Spin(u);
            routes["slot/UseDust"] = (u, b) =>
            {
                if ((int)b["Amount"] > u.FlowerDust)
                {
                    return new Reply { Status = 400, Body = new { Message = "insufficient flower dust", Amount = u.FlowerDust } };
                }
                u.FlowerDust -= (int)b["Amount"];
                return new { Amount = u.FlowerDust };
            };
            routes["slot/AddDust"] = (u, b) => new { Amount = u.FlowerDust += (int)b["Amount"] };

            routes["boost/GetBoosts"] = (u, b) => new { Boosts = u.Boosts.Select(p => new { BoostId = p.Key, Quantity = p.Value }) };
            routes["boost/ConsumeBoost"] = (u, b) =>
            {
                int id = (int)b["BoostId"];
                return u.BoostCount(id) <= 0 ? Fail(400, "insufficient boosts") : (object)new { BoostId = id, Quantity = u.AddBoost(id, -1) };
            };
            routes["lateupload/UpdateBoosts"] = (u, b) => new { BoostId = (int)b["BoostId"], Amount = u.AddBoost((int)b["BoostId"], (int)b["Amount"]) };
            routes["lateupload/UnlockBody"] = (u, b) => new { AvatarId = UserState.Own(u.Body, (int)b["Body"]) };
            routes["lateupload/UnlockHead"] = (u, b) => new { AvatarId = UserState.Own(u.Head, (int)b["Head"]) };
            routes["lateupload/ConsumeCoins"] = (u, b) =>
            {
                // A resent transaction (its answer was lost) is answered again without a second charge.
                string transaction = (string)b["TransactionId"];
                if (!transactions.Contains(transaction))
                {
                    if ((int)b["Amount"] > u.Coins)
                    {
                        return Fail(400, "insufficient coins");
                    }
                    u.Coins -= (int)b["Amount"];
                    transactions.Add(transaction);
                }
                return new { TransactionId = transaction, Amount = u.Coins };
            };

            routes["life/AddLife"] = (u, b) => { u.ChangeLives(1); return Ok; };
            routes["life/ConsumeLives"] = (u, b) => { u.ChangeLives(-(int)b["Amount"]); return u.Info(); };

            routes["level/GetLevels"] = (u, b) => new { u.CurrentLevel, Levels = u.Levels.Values.OrderBy(l => l.Level) };
            routes["level/UpdateLevel"] = (u, b) =>
            {
                int level = (int)b["Level"];
                LevelResult result;
                if (!u.Levels.TryGetValue(level, out result))
                {
                    u.Levels[level] = result = new LevelResult { Level = level };
                }
                result.Stars = Math.Max(result.Stars, (int)b["Stars"]);
                result.Score = Math.Max(result.Score, (int)b["Score"]);
                if ((int)b["Stars"] > 0)
                {
                    u.CurrentLevel = Math.Max(u.CurrentLevel, level);
                }
                return new { result.Level, result.Stars, result.Score, u.CurrentLevel };
            };
        }

        /// <summary>
        /// Forgets every token, as a restarted server would; for tests.
        /// </summary>
        public void ForgetTokens()
        {
            tokens.Clear();
        }

        private object Authenticate(string uniqueId, string facebookId)
        {
            if (string.IsNullOrEmpty(uniqueId))
            {
                return Fail(400, "missing UniqueId");
            }
            UserState user;
            if (!byUniqueId.TryGetValue(uniqueId, out user))
            {
                user = new UserState(users.Count + 1, uniqueId);
                users.Add(user);
                byUniqueId.Add(uniqueId, user);
            }
            user.FacebookId = facebookId ?? user.FacebookId;
            string token = Guid.NewGuid().ToString();
            tokens.Add(token, user);
            return new { Token = token };
        }

        private object Send(UserState u, JObject b, bool isRequest)
        {
            long recipient = (long)b["Recipient"];
            if (!users.Any(f => f.UserId == recipient))
            {
                return Fail(400, "unknown recipient");
            }
            gifts.Add(new Gift { GiftId = ++lastGiftId, From = u.UserId, To = recipient, GiftType = (int)b["GiftType"], GiftValue = (int)b["GiftValue"], IsRequest = isRequest });
            return Ok;
        }

        /// <summary>
        /// Takes the item's price in coins and grants it; a dust pack answers the new dust total,
        /// anything else the ItemId.
        /// </summary>
        private object Purchase(UserState u, int itemId, bool dust)
        {
            (string Kind, int Cost, int Quantity, int Boost) item;
            if (!Products.TryGetValue(itemId, out item))
            {
                return Fail(400, "unknown item");
            }
            if (item.Cost > u.Coins)
            {
                return Fail(400, "insufficient coins");
            }
            u.Coins -= item.Cost;
            switch (item.Kind)
            {
                case "Pack":
                    u.AddBoost(ExtendedGuide, item.Quantity);
                    u.AddBoost(ExtraMoves, item.Quantity);
                    u.AddBoost(LargeBucket, item.Quantity);
                    break;
                case "Boost": u.AddBoost(item.Boost, item.Quantity); break;
                case "Lives": u.ChangeLives(item.Quantity); break;
                case "Dust": u.FlowerDust += item.Quantity; break;
                case "Head": UserState.Own(u.Head, item.Quantity); break;
                case "Body": UserState.Own(u.Body, item.Quantity); break;
            }
            return new { u.Coins, ResponseValue = dust ? u.FlowerDust : itemId };
        }

        private static IEnumerable<JToken> Ids(JToken list)
        {
            return list as JArray ?? new JArray();
        }
    }
}
