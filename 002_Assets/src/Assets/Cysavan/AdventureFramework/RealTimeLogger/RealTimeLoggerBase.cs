/*
 * Turns game events into tracking lines in a statsd-like text format and hands each batch to a
 * subclass for delivery. Each public event method builds a dotted type key, then makes one line
 * per metric with addCount ("key:n|c") or addTiming ("key:value|ms"). It joins the lines with "\n"
 * and passes the whole string to the abstract TrySend once. Every key starts with the static
 * prefix NS, then an FBY/FBN flag, then "unity.", the type and the metric name. Many event values,
 * such as attempt or star counts, are placed in the key itself with a count of 1, rather than sent
 * as values.
 */
using System;
using Assets.Cysavan.AdventureFramework;
using UnityEngine;

namespace Assets.Cysavan.AdventureFramework.RealTimeLogger
{
	public abstract class RealTimeLoggerBase : IRealTimeLogger
	{
		/*
				Define String Formats for sending interaction details
		*/

		private static string NS = AdventureSettings.AppName + "." + AdventureSettings.AppVersion + ".Android." + Application.systemLanguage + ".";

		/// <summary>
		/// Reads the fbConnected preference on every call, so a later Facebook connect changes the
		/// keys that follow. For example, with the flag set to 1 and type "shop.tab", the result is
		/// NS + "FBY.unity.shop.tab.".
		/// </summary>
		private string getNamespace(string type) {
			string fb = (UserPrefs.GetInt ("fbConnected", 0) == 1) ? "FBY" : "FBN";
			string ns = NS + fb + ".";
			return ns + "unity." + type + ".";
		}

		/// <summary>
		/// Builds one counter line with increment c, which defaults to 1; for example
		/// addCount("shop.tab", "coins") gives "&lt;namespace&gt;coins:1|c".
		/// </summary>
		private string addCount(string type, string e, int c = 1) {
			return getNamespace(type) + e + ":" + c + "|c";
		}

		/// <summary>
		/// The value is passed in as a string and used as it is; callers also use this "|ms" form
		/// for plain quantities such as moves, dust or coins, not only for times.
		/// </summary>
		private string addTiming(string type, string e, string ms) {
			return getNamespace(type) + e + ":" + ms + "|ms";
		}

		#region Progression

		/// <summary>
		/// For levels 1 to 10, the user's ABVariant is appended straight after the index with no
		/// separator, but only when the wizard instance and its user exist; other levels keep the
		/// plain "level.N.start" key.
		/// </summary>
		public void ProgressionLevelStarted(int levelIndex, int attempt, int starCount, int[] boostsUsed)
		{
			string type = "level." + levelIndex + ".start";
			if (levelIndex >= 1 && levelIndex <= 10 && AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
			{
				// track A/B split levels
				type = "level." + levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant + ".start";
			}

			// The attempt number and star count go into the key names, so each event adds 1 to a
			// counter such as "attempt.3".
			string logString = addCount(type, "attempt." + attempt, 1);
			logString += "\n" + addCount(type, "stars." + starCount, 1);
			// Adds one counter line per boost id, so an empty array adds none; the array must not
			// be null.
			foreach(int boost in boostsUsed)
			{
				logString += "\n" + addCount(type, "boost." + boost, 1);
			}
			TrySend(logString);
		}

		/// <summary>
		/// Uses the same A/B key rule as the start event, then sends four counters with values in
		/// their names and two value entries.
		/// </summary>
		public void ProgressionLevelFailed(int levelIndex, int attempt, int extraMoves, int secondsPlayed, int flowerDust, int blueTaken, int blueLeft)
		{
			string type = "level." + levelIndex + ".failed";
			if (levelIndex >= 1 && levelIndex <= 10 && AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
			{
				// track A/B split levels
				type = "level." + levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant + ".failed";
			}

			string logString = addCount(type, "attempt." + attempt, 1);
			logString += "\n" + addCount(type, "extraMoves." + extraMoves, 1);
			logString += "\n" + addCount(type, "blueLeft." + blueLeft, 1);
			logString += "\n" + addCount(type, "blueTaken." + blueTaken, 1);
			logString += "\n" + addTiming(type, "secondsPlayed", secondsPlayed.ToString());
			logString += "\n" + addTiming(type, "flowerDust", flowerDust.ToString());
	
			TrySend(logString);
		}

		/// <summary>
		/// Same key scheme as the failed event, with "completed" as the type suffix and stars and
		/// shotsleft sent as named counters.
		/// </summary>
		public void ProgressionLevelComplete(int levelIndex, int attempt, int stars, int extraMoves, int secondsPlayed, int flowerDust, int shotsleft)
		{
			string type = "level." + levelIndex + ".completed";
			if (levelIndex >= 1 && levelIndex <= 10 && AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
			{
				// track A/B split levels
				type = "level." + levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant + ".completed";
			}

			string logString = addCount(type, "attempt." + attempt, 1);
			logString += "\n" + addCount(type, "stars." + stars, 1);
			logString += "\n" + addCount(type, "extraMoves." + extraMoves, 1);
			logString += "\n" + addCount(type, "shotsleft." + shotsleft, 1);
			logString += "\n" + addTiming(type, "secondsPlayed", secondsPlayed.ToString());
			logString += "\n" + addTiming(type, "flowerDust", flowerDust.ToString());
	
			TrySend(logString);
		}

		/// <summary>
		/// Sends only value entries, no counters: movesLeft and secondsPlayed.
		/// </summary>
		public void ProgressionLevelExit(int levelIndex, int movesLeft, int secondsPlayed)
		{
			string type = "level." + levelIndex + ".exit";
			if (levelIndex >= 1 && levelIndex <= 10 && AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
			{
				// track A/B split levels
				type = "level." + levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant + ".exit";
			}

			string logString = addTiming(type, "movesLeft", movesLeft.ToString());
			logString += "\n" + addTiming(type, "secondsPlayed", secondsPlayed.ToString());

			TrySend(logString);
		}

		public void ProgressionLevelBuyMoves(int levelIndex, int movesBought)
		{
			string type = "level." + levelIndex + ".buymoves";
			if (levelIndex >= 1 && levelIndex <= 10 && AdventureFrameworkGrandWizard.Instance != null && AdventureFrameworkGrandWizard.Instance.user != null)
			{
				// track A/B split levels
				type = "level." + levelIndex + AdventureFrameworkGrandWizard.Instance.user.ABVariant + ".buymoves";
			}

			// The number of moves bought becomes the metric name itself; for example, 5 moves
			// gives a line ending "5:1|c".
			string logString = addCount(type, movesBought + "", 1);

			TrySend(logString);
		}

		#endregion

		#region Monetization

		/// <summary>
		/// The type includes where the shop was opened from, and "yes"/"no" counts whether the
		/// purchase was accepted.
		/// </summary>
		public void ShopCoinWindow(string openedFrom, int coinValue, bool accepted)
		{
			string type = "shop.coins." + openedFrom;
			string logString = addCount(type, accepted ? "yes" : "no", 1);
            // The coin value line is written only for positive values.
            if (coinValue > 0)
            {
                logString += "\n" + addTiming(type, "value", coinValue.ToString());
            }


			// On acceptance, a price is looked up in the default text resources under
			// "shop.coins." plus the coin value and parsed as a double. It is reported under the
			// shared type "shop.coins", not the per-origin type. If parsing fails, no total line
			// is added.
			if(accepted)
			{
				// this could be simpler if we had the full key, buy from table is missing the count.
				double priceTotal = 0;
				if(double.TryParse(i18n.TextResource.GetDefaultString("shop.coins." + coinValue), out priceTotal))
				{
					logString += "\n" + addTiming("shop.coins", "total", priceTotal.ToString());
				}
			}


			TrySend(logString);
		}

		public void ShopConfirmWindow(string product, bool accepted)
		{
			string type = "shop.confirm." + product;
			string logString = addCount(type, accepted ? "yes" : "no", 1);

			TrySend(logString);
		}

		public void ShopOpenTab(string tab)
		{
			string type = "shop.tab";
			string logString = addCount(type, tab, 1);

			TrySend(logString);
		}

		#endregion

		#region Social

		public void SocialSendGift(string gift, bool sent)
		{
			string type = "social.gift.send." + gift;
			string logString = addCount(type, (sent ? "yes" : "no"));

			TrySend(logString);
		}

		/// <summary>
		/// Sends nothing.
		/// </summary>
		public void SocialAskLife()
		{
		}

		/// <summary>
		/// The gift name and count are joined into one key; for example, count 3 gives a line
		/// ending "&lt;gift&gt;.3:1|c".
		/// </summary>
		public void SocialRecieveGift(string gift, int count)
		{
			string type = "social.gift.recieve";
			string logString = addCount(type, gift + "." + count);

			TrySend(logString);
		}

		public void SocialConnectFacebook()
		{
			string type = "social.facebook";
			string logString = addCount(type, "connect");

			TrySend(logString);
		}

		public void SocialSelfie()
		{
			string type = "social.facebook";
			string logString = addCount(type, "selfie");

			TrySend(logString);
		}

		public void SocialInviteFriends(int friendCount, bool sent)
		{
			string type = "social.facebook.invite";
			// friendCount is used as the counter increment instead of 1; for example, 4 invites
			// sent gives "yes:4|c".
			string logString = addCount(type, (sent ? "yes" : "no"), friendCount);

			TrySend(logString);
		}

		public void SocialShare(string share)
		{
			string type = "social.facebook.share";
			string logString = addCount(type, share);

			TrySend(logString);
		}

		#endregion

		#region Meta

		public void MetaSpin()
		{
			string type = "meta.machine";
			string logString = addCount(type, "spin");

			TrySend(logString);
		}

		public void MetaVisitMachine(bool hasDust)
		{
			string type = "meta.machine";
			string logString = addCount(type, "visit." + (hasDust ? "dust" : "nodust"));

			TrySend(logString);
		}

		public void MetaVisitWardrobe()
		{
			string type = "meta.wardrobe";
			string logString = addCount(type, "visit");

			TrySend(logString);
		}

		/// <summary>
		/// Either part may be null. The newline is added only when both are present, and if both
		/// are null an empty string is still passed to TrySend.
		/// </summary>
		public void MetaSetAvatar(int? head, int? body)
		{
			string type = "meta.wardrobe";
			string logString = string.Empty;
			if(head != null)
			{
				logString = addCount(type, "avatar.head." + head);
				if(body != null)
				{
					logString += "\n";
				}
			} 

			if(body != null)
			{
				logString += addCount(type, "avatar.body." + body);
			}

			TrySend(logString);
		}

		#endregion

		#region Retention

		/// <summary>
		/// Every session total, including counts such as completed levels, is sent as a "|ms" value
		/// entry.
		/// </summary>
		public void SessionEnd(int completedLevels, int usedBoosts, int usedCoins, int usedLives, int socialInteractions, int sessionSeconds)
		{
			string type = "session.end";
			string logString = addTiming(type, "completedLevels", completedLevels + "");
			logString += "\n" + addTiming(type, "usedBoosts", usedBoosts + "");
			logString += "\n" + addTiming(type, "usedCoins", usedCoins + "");
			logString += "\n" + addTiming(type, "usedLives", usedLives + "");
			logString += "\n" + addTiming(type, "socialInteractions", socialInteractions + "");
			logString += "\n" + addTiming(type, "secondsPlayed", sessionSeconds + "");

			TrySend(logString);
		}

		/// <summary>
		/// The daily game count is always sent; the day and week counters are added only when
		/// given.
		/// </summary>
		public void RetentionGameStart(int dailyGameCount, int? dayCount, int? weekCount)
		{
			string type = "session.start";
			string logString = addCount(type, "dailyGames." + dailyGameCount);
			if(dayCount != null)
			{
				logString += "\n" + addCount(type, "dayCount." + dayCount);
			}
			if(weekCount != null)
			{
				logString += "\n" + addCount(type, "weekCount." + weekCount);
			}
			
			TrySend(logString);
		}

		public void RetentionDay(int day)
		{
			string type = "retention";
			string logString = addCount(type, "days." + day);

			TrySend(logString);
		}

		#endregion

		/// <summary>
		/// Gets one or more newline-separated lines with no trailing newline; subclasses decide
		/// how, or whether, to deliver them.
		/// </summary>
		protected abstract void TrySend(string logString);
	}
}
