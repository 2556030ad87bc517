/*
 * Reports game analytics to the Adjust SDK through the IRealTimeLogger interface. Each method puts
 * its arguments into a new string-to-string dictionary and passes it, with a fixed event token, to
 * Adjust.trackEvent. No state is kept between calls, so the methods can be called in any order.
 * Numbers are sent as their ToString() text and booleans as "1" or "0". Events with nothing to
 * report pass null instead of a dictionary. An accepted coin purchase also reports revenue, priced
 * by looking up a default text resource.
 */
using System.Collections.Generic;
using RngEngine.GameEngine;
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
    /// <summary>
    /// Keeps no fields. Every call builds and discards its own parameter dictionary. Dictionary.Add
    /// throws on a repeated key, so within one method each key must be added only once.
    /// </summary>
    public class RealTimeAdjust : IRealTimeLogger
    {
        /// <summary>
        /// current progression logging
        /// </summary>
        public void ProgressionLevelStarted(int levelIndex, int attempt, int starCount, int[] boostsUsed)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("levelIndex", levelIndex.ToString());
            _parameters.Add("attempt", attempt.ToString());
            _parameters.Add("stars", starCount.ToString());
            // Only the number of boosts is sent, not which boosts they were. boostsUsed must be
            // non-null, or reading Length throws a NullReferenceException before any event is
            // sent.
            _parameters.Add("boosts", boostsUsed.Length.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_STARTED", _parameters);
        }

        /// <summary>
        /// current progression logging
        /// </summary>
        public void ProgressionLevelFailed(int levelIndex, int attempt, int extraMoves, int secondsPlayed, int flowerDust, int blueTaken, int blueLeft)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("levelIndex", levelIndex.ToString());
            _parameters.Add("attempt", attempt.ToString());
            _parameters.Add("extraMoves", extraMoves.ToString());
            _parameters.Add("blueTaken", blueTaken.ToString());
            _parameters.Add("blueLeft", blueLeft.ToString());
            _parameters.Add("secondsPlayed", secondsPlayed.ToString());
            _parameters.Add("flowerDust", flowerDust.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_FAILED", _parameters);
        }

        /// <summary>
        /// current progression logging
        /// </summary>
        public void ProgressionLevelComplete(int levelIndex, int attempt, int stars, int extraMoves, int secondsPlayed, int flowerDust, int shotsleft)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("levelIndex", levelIndex.ToString());
            _parameters.Add("attempt", attempt.ToString());
            _parameters.Add("stars", stars.ToString());
            _parameters.Add("extraMoves", extraMoves.ToString());
            _parameters.Add("secondsPlayed", secondsPlayed.ToString());
            _parameters.Add("flowerDust", flowerDust.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_COMPLETE", _parameters);
        }

        /// <summary>
        /// current progression logging
        /// </summary>
        public void ProgressionLevelExit(int levelIndex, int movesLeft, int secondsPlayed)
        {
            // An exit event carries only the level index and the seconds played.
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("levelIndex", levelIndex.ToString());
            _parameters.Add("secondsPlayed", secondsPlayed.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_LEVEL_EXIT", _parameters);
        }

        public void ProgressionLevelBuyMoves(int levelIndex, int movesBought)
        {
        }

        /// <summary>
        /// Shop
        /// </summary>
        public void ShopCoinWindow(string openedFrom, int coinValue, bool accepted)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("accepted", accepted ? "1" : "0");
            _parameters.Add("value", coinValue.ToString());
            // openedFrom is stored exactly as given; nothing here checks it for null or empty
            // text.
            _parameters.Add("openedFrom", openedFrom);


            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SHOP_COIN_WINDOW", _parameters);

            // track spending
            if (accepted)
            {
                // Revenue is reported only when the purchase was accepted and the price lookup
                // below succeeds; otherwise only the window event above is sent.
                double _value = 0;
                // The price text is keyed by the coin value, so coinValue 500 looks up
                // "shop.coins.500". TryParse uses the current culture. Missing or non-numeric text
                // leaves _found false, so no revenue is sent.
                var _found = double.TryParse(TextResource.GetDefaultString("shop.coins." + coinValue.ToString()), out _value);

                if (_found)
                {
                    // The parsed price is multiplied by 100 before it is reported, so a resource
                    // value of 2.5 is sent as 250. No event token or parameters are attached to
                    // the revenue call.
                    Adjust.trackRevenue(_value * 100, null, null);
                }
            }
        }

        public void ShopConfirmWindow(string product, bool accepted)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("accepted", accepted ? "1" : "0");
            _parameters.Add("product", product);

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SHOP_CONFIRM_WINDOW", _parameters);
        }

        public void ShopOpenTab(string tab)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("tab", tab);

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SHOP_OPEN_TAB", _parameters);
        }

        /// <summary>
        /// social behaviour logging
        /// </summary>
        public void SocialSendGift(string gift, bool sent)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("sent", sent ? "1" : "0");
            _parameters.Add("gift", gift);

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_SEND_GIFT", _parameters);
        }

        public void SocialAskLife()
        {
            // No parameters are attached, so the event token alone records the request.
            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_ASK_LIFE", null);
        }

        public void SocialRecieveGift(string gift, int count)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("count", count.ToString());
            _parameters.Add("gift", gift);

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_RECEIVE_GIFT", _parameters);
        }

        public void SocialConnectFacebook()
        {
            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_CONNECT_FACEBOOK", null);
        }

        public void SocialSelfie()
        {
            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_SELFIE", null);
        }

        public void SocialInviteFriends(int friendCount, bool sent)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("sent", sent ? "1" : "0");
            _parameters.Add("count", friendCount.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_INVITE_FRIENDS", _parameters);
        }

        public void SocialShare(string share)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("share", share);

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SOCIAL_SHARE", _parameters);
        }

        /// <summary>
        /// meta application behaviour
        /// </summary>
        public void MetaSpin()
        {
            Adjust.trackEvent("ADJUST_EVENT_TOKEN_META_SPIN", null);
        }

        public void MetaVisitMachine(bool hasDust)
        {
            // Whether the player has dust is encoded by choosing between two event tokens rather
            // than as a parameter, so each case is counted as a separate event.
            Adjust.trackEvent(hasDust ? "ADJUST_EVENT_TOKEN_META_MACHINE_WITH_DUST" : "ADJUST_EVENT_TOKEN_META_MACHINE_NO_DUST", null);
        }

        public void MetaVisitWardrobe()
        {
            Adjust.trackEvent("ADJUST_EVENT_TOKEN_META_VISIT_WARDROBE", null);
        }

        public void MetaSetAvatar(int? head, int? body)
        {
            // Only the parts that were supplied are added. If both head and body are null, an
            // empty dictionary is sent rather than null.
            var _parameters = new Dictionary<string, string>();

            if (head != null)
            {
                // ToString on a non-null int? gives its digits, so a head of 3 is sent as "3".
                _parameters.Add("head", head.ToString());
            }

            if (body != null)
            {
                _parameters.Add("body", body.ToString());
            }

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_META_SET_AVATAR", _parameters);
        }

        public void SessionEnd(int completedLevels, int usedBoosts, int usedCoins, int usedLives, int socialInteractions, int sessionSeconds)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("completedLevels", completedLevels.ToString());
            _parameters.Add("usedBoosts", usedBoosts.ToString());
            _parameters.Add("usedLives", usedLives.ToString());
            _parameters.Add("usedCoins", usedCoins.ToString());
            _parameters.Add("socialInteractions", socialInteractions.ToString());
            // The session length is sent under the same "secondsPlayed" key that the level events
            // use.
            _parameters.Add("secondsPlayed", sessionSeconds.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_SESSION_END", _parameters);
        }

        public void RetentionGameStart(int dailyGameCount, int? dayCount, int? weekCount)
        {
            var _parameters = new Dictionary<string, string>();
            // dailyGames is always present. dayCount and weekCount are added only when they have a
            // value, so the receiver may see one, two or three keys.
            _parameters.Add("dailyGames", dailyGameCount.ToString());

            if (dayCount != null)
            {
                _parameters.Add("dayCount", dayCount.Value.ToString());
            }

            if (weekCount != null)
            {
                _parameters.Add("weekCount", weekCount.Value.ToString());
            }

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_RETENTION_GAME_START", _parameters);
        }

        public void RetentionDay(int day)
        {
            var _parameters = new Dictionary<string, string>();
            _parameters.Add("day", day.ToString());

            Adjust.trackEvent("ADJUST_EVENT_TOKEN_RETENTION_DAY", _parameters);
        } 
    }
}
