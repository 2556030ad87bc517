// Stands in for the game's server: one player's data as the stand-in keeps it in memory.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Backend
{
    /// <summary>
    /// A player found by UniqueId (and by each Token handed out): wallet, lives, level, avatars,
    /// boosts, level results and daily bonus.
    /// </summary>
    public sealed class UserState
    {
        public const int MinutesPerLife = 20;

        public readonly long UserId;
        public readonly string UniqueId;
        public string FacebookId, Name = "Player", AndroidPushToken;
        public int Coins = 500, FlowerDust = 1000, Lives = 5, MaxLives = 5, CurrentLevel, MaxWorldUnlocked = 1;
        public DateTime NextLife = DateTime.UtcNow.AddMinutes(MinutesPerLife);
        public int AvatarTexture, AvatarHead, AvatarBody, AvatarExtra;
        public List<int> Head = new List<int> { 0, 7 }, Body = new List<int> { 0 }, Extra = new List<int>();
        public readonly Dictionary<int, int> Boosts = new Dictionary<int, int>();
        public readonly Dictionary<int, LevelResult> Levels = new Dictionary<int, LevelResult>();
        public int BonusDay;
        public DateTime BonusDate = DateTime.MinValue;

        public UserState(long userId, string uniqueId)
        {
            UserId = userId;
            UniqueId = uniqueId;
        }

        /// <summary>
        /// The day (1 to 5) of the bonus open today, 0 once claimed: the day after yesterday's, else 1.
        /// </summary>
        public int DailyBonus
        {
            get
            {
                DateTime today = DateTime.UtcNow.Date;
                return BonusDate == today ? 0 : BonusDate == today.AddDays(-1) ? BonusDay % 5 + 1 : 1;
            }
        }

        public bool ClaimDailyBonus()
        {
            int day = DailyBonus;
            if (day == 0)
            {
                return false;
            }
            BonusDay = day;
            BonusDate = DateTime.UtcNow.Date;
            return true;
        }

        /// <summary>
        /// Adds (or with a negative amount takes) lives within 0..MaxLives, after the lives regained
        /// since NextLife; while full the next life stays one interval away.
        /// </summary>
        public void ChangeLives(int amount)
        {
            Regenerate();
            Lives = Math.Max(0, Math.Min(MaxLives, Lives + amount));
            Regenerate();
        }

        private void Regenerate()
        {
            DateTime now = DateTime.UtcNow;
            while (Lives < MaxLives && now >= NextLife)
            {
                Lives++;
                NextLife = NextLife.AddMinutes(MinutesPerLife);
            }
            if (Lives >= MaxLives)
            {
                NextLife = now.AddMinutes(MinutesPerLife);
            }
        }

        public int BoostCount(int boostId)
        {
            int count;
            return Boosts.TryGetValue(boostId, out count) ? count : 0;
        }

        public int AddBoost(int boostId, int amount)
        {
            return Boosts[boostId] = Math.Max(0, BoostCount(boostId) + amount);
        }

        public static int Own(List<int> owned, int id)
        {
            if (!owned.Contains(id))
            {
                owned.Add(id);
            }
            return id;
        }

        /// <summary>
        /// The reply of User/GetUserInfo/ (and life/ConsumeLives/), as UserDetails.FillFromJSON reads it.
        /// </summary>
        public object Info()
        {
            ChangeLives(0);
            return new
            {
                UserId, UserImage = (string)null, FacebookId, AdventureAccountId = UniqueId, AB = (string)null,
                IOSPushToken = (string)null, AndroidPushToken, Name, CurrentLives = Lives, MaxLives,
                NextLife = NextLife.ToString("u", CultureInfo.InvariantCulture),
                SecondsToLife = (int)Math.Ceiling((NextLife - DateTime.UtcNow).TotalSeconds),
                CurrentLevel, Coins, FlowerDust, MaxWorldUnlocked, AvatarTexture, AvatarHead, AvatarBody, AvatarExtra, DailyBonus
            };
        }
    }

    /// <summary>
    /// A player's best result on one level.
    /// </summary>
    public sealed class LevelResult
    {
        public int Level, Stars, Score;
    }

    /// <summary>
    /// A gift or request from one user to another, pending until accepted (or fetched, for requests).
    /// </summary>
    public sealed class Gift
    {
        public long GiftId, From, To;
        public int GiftType, GiftValue;
        public bool IsRequest;
    }
}
