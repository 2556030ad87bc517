/*
 * Contract for a receiver of gameplay metrics: each method reports one event, and the name
 * prefixes group them into Progression, Shop, Social, Meta, Session and Retention events.
 * Implementations decide where the data goes.
 */
namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
    /// <summary>
    /// Receives the game's metrics events.
    /// </summary>
    public interface IRealTimeLogger
    {
        void ProgressionLevelStarted(int levelIndex, int attempt, int starCount, int[] boostsUsed);
        void ProgressionLevelFailed(int levelIndex, int attempt, int extraMoves, int secondsPlayed, int flowerDust, int blueTaken, int blueLeft);
        void ProgressionLevelComplete(int levelIndex, int attempt, int stars, int extraMoves, int secondsPlayed, int flowerDust, int shotsleft);
        void ProgressionLevelExit(int levelIndex, int movesLeft, int secondsPlayed);
        void ProgressionLevelBuyMoves(int levelIndex, int movesBought);
        void ShopCoinWindow(string openedFrom, int coinValue, bool accepted);
        void ShopConfirmWindow(string product, bool accepted);
        void ShopOpenTab(string tab);
        void SocialSendGift(string gift, bool sent);
        void SocialAskLife();
        void SocialRecieveGift(string gift, int count);
        void SocialConnectFacebook();
        void SocialSelfie();
        void SocialInviteFriends(int friendCount, bool sent);
        void SocialShare(string share);
        void MetaSpin();
        void MetaVisitMachine(bool hasDust);
        void MetaVisitWardrobe();
        /// <summary>
        /// Head and body are nullable, so a call may carry either, both or neither.
        /// </summary>
        void MetaSetAvatar(int? head, int? body);
        void SessionEnd(int completedLevels, int usedBoosts, int usedCoins, int usedLives, int socialInteractions, int sessionSeconds);
        /// <summary>
        /// dayCount and weekCount are optional and default to null, so a caller may pass only
        /// dailyGameCount.
        /// </summary>
        void RetentionGameStart(int dailyGameCount, int? dayCount = null, int? weekCount = null);
        void RetentionDay(int day);
    }
}
