/*
 * Maps each GameBoost value to the data that shop, slot machine and popup code need: a store
 * ProductID, an icon resource name, a mesh name, and localized unlock, win and store-description
 * text. Each mapper is a switch over the same nine boost values and throws
 * ArgumentOutOfRangeException for any other value, such as an int cast to GameBoost that has no
 * case. Text comes from TextResource under keys built as "gameBoosts.<name>..." or
 * "shop.items.<name>.description". The slot-machine text goes through AmountToString, which picks
 * a singular or plural key from the amount.
 */
using System;
using Assets.Cysavan.AdventureFramework.i18n;

namespace Assets.Cysavan.Flowerpop.Enums.Extensions
{
	public static class GameBoostExtensions
	{
		/// <summary>
		/// Gives the store product for a boost. STARTWITH_PEG_EXPLODING, STARTWITH_PEG_SPAWNBALL,
		/// STARTWITH_PEG_RUBBER and STARTWITH_PEG_HIVE all return Consumable_Two_Nuts, the same
		/// product as TWO_NUTS.
		/// </summary>
		public static ProductID ToStoreItem(this GameBoost boostType)
		{
			switch (boostType)
			{
				case GameBoost.EXTRA_MOVES:
					return ProductID.Consumable_Extra_Moves;
				case GameBoost.LARGE_BUCKET:
					return ProductID.Consumable_Bigbucket;
				case GameBoost.EXTENDED_GUIDE:
					return ProductID.Consumable_Guide;
				case GameBoost.TWO_BALLS:
					return ProductID.Consumable_Two_Balls;
				case GameBoost.TWO_NUTS:
					return ProductID.Consumable_Two_Nuts;
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return ProductID.Consumable_Two_Nuts;
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return ProductID.Consumable_Two_Nuts;
				case GameBoost.STARTWITH_PEG_RUBBER:
					return ProductID.Consumable_Two_Nuts;
				case GameBoost.STARTWITH_PEG_HIVE:
					return ProductID.Consumable_Two_Nuts;
				default:
					throw new ArgumentOutOfRangeException("boostType");
			}
		}

		/// <summary>
		/// Gives the icon resource name for every boost. ToMeshName uses the same strings for the
		/// first five boosts.
		/// </summary>
		public static string ToResourceName(this GameBoost boostType)
		{
			switch (boostType)
			{
				case GameBoost.EXTRA_MOVES:
					return "ExtraMovesIcon";
				case GameBoost.LARGE_BUCKET:
					return "BigCartIcon";
				case GameBoost.EXTENDED_GUIDE:
					return "ExtendedGuideIcon";
				case GameBoost.TWO_BALLS:
					return "TwoBallsIcon";
				case GameBoost.TWO_NUTS:
					return "TwoNutsIcon";
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return "ExplodingPegIcon";
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return "SpawnPegIcon";
				case GameBoost.STARTWITH_PEG_HIVE:
					return "HivePegIcon";
				case GameBoost.STARTWITH_PEG_RUBBER:
					return "RubberPegIcon";
				default:
					throw new ArgumentOutOfRangeException("boostType");
			}
		} 
		
		/// <summary>
		/// Each boost has its own "gameBoosts.&lt;name&gt;.unlocked" key. The &lt;name&gt; part
		/// does not always match the shop key for the same boost, for example largeBucket here and
		/// bigBucket in ToStoreDescriptionText.
		/// </summary>
		public static string ToPopupText(this GameBoost boostType)
		{
			switch (boostType)
			{
				case GameBoost.LARGE_BUCKET:
					return TextResource.GetString("gameBoosts.largeBucket.unlocked");
				case GameBoost.EXTENDED_GUIDE:
					return TextResource.GetString("gameBoosts.extendedGuide.unlocked");
				case GameBoost.EXTRA_MOVES:
					return TextResource.GetString("gameBoosts.extraMoves.unlocked");
				case GameBoost.TWO_BALLS:
					return TextResource.GetString("gameBoosts.twoBalls.unlocked");
				case GameBoost.TWO_NUTS:
					return TextResource.GetString("gameBoosts.twoNuts.unlocked");
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return TextResource.GetString("gameBoosts.exploding.unlocked");
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return TextResource.GetString("gameBoosts.spawnball.unlocked");
				case GameBoost.STARTWITH_PEG_HIVE:
					return TextResource.GetString("gameBoosts.hive.unlocked");
				case GameBoost.STARTWITH_PEG_RUBBER:
					return TextResource.GetString("gameBoosts.rubber.unlocked");
				default:
					throw new ArgumentOutOfRangeException("boostType");
			}
		}

		/// <summary>
		/// Gives a mesh name only for the five basic boosts, reusing their icon names. The four
		/// STARTWITH_PEG boosts return String.Empty instead of throwing, so callers must handle an
		/// empty name themselves.
		/// </summary>
		public static string ToMeshName(this GameBoost boostType)
		{
			switch (boostType)
			{
				case GameBoost.LARGE_BUCKET:
					return "BigCartIcon";
				case GameBoost.EXTENDED_GUIDE:
					return "ExtendedGuideIcon";
				case GameBoost.EXTRA_MOVES:
					return "ExtraMovesIcon";
				case GameBoost.TWO_BALLS:
					return "TwoBallsIcon";
				case GameBoost.TWO_NUTS:
					return "TwoNutsIcon";
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return String.Empty;
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return String.Empty;
				case GameBoost.STARTWITH_PEG_HIVE:
					return String.Empty;
				case GameBoost.STARTWITH_PEG_RUBBER:
					return String.Empty;
				default:
					throw new ArgumentOutOfRangeException("boostType");
			}
		}
		
		/// <summary>
		/// Builds the slot-machine win message from the short name of the boost and the amount won.
		/// AmountToString chooses singular or plural.
		/// </summary>
		public static string ToSlotMachineWinText(this GameBoost boostType, int amountWon)
		{
			switch (boostType)
			{
				case GameBoost.LARGE_BUCKET:
					return AmountToString("largeBucket", amountWon);
				case GameBoost.EXTENDED_GUIDE:
					return AmountToString("extendedGuide", amountWon);
				case GameBoost.EXTRA_MOVES:
					return AmountToString("extraMoves", amountWon);
				case GameBoost.TWO_BALLS:
					return AmountToString("twoBalls", amountWon);
				case GameBoost.TWO_NUTS:
					return AmountToString("twoNuts", amountWon);
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return AmountToString("exploding", amountWon);
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return AmountToString("spawnball", amountWon);
				case GameBoost.STARTWITH_PEG_HIVE:
					return AmountToString("hive", amountWon);
				case GameBoost.STARTWITH_PEG_RUBBER:
					return AmountToString("rubber", amountWon);
				default:
					throw new ArgumentOutOfRangeException("boostType");
			}
		}

		/// <summary>
		/// Only an amount above 1 uses the plural key, and only the plural key gets the amount as a
		/// format argument. For example, "twoBalls" with 3 gives
		/// GetStringFormat("gameBoosts.twoBalls.slotMachineWin.plural", 3). An amount of 1, and
		/// also 0 or a negative amount, gives the singular key without a number.
		/// </summary>
		private static string AmountToString(string resourceName, int amount)
		{
			return amount > 1
			   ? TextResource.GetStringFormat("gameBoosts." + resourceName + ".slotMachineWin.plural", amount)
			   : TextResource.GetString("gameBoosts." + resourceName + ".slotMachineWin.singular");
		}
		/// <summary>
		/// Boost descriptions for the shop come from the "shop.items" key namespace, not from
		/// "gameBoosts".
		/// </summary>
		public static string ToStoreDescriptionText(this GameBoost boost)
		{
			switch (boost)
			{
				case GameBoost.LARGE_BUCKET:
					return TextResource.GetString("shop.items.bigBucket.description");
				case GameBoost.EXTENDED_GUIDE:
					return TextResource.GetString("shop.items.extendedGuide.description");
				case GameBoost.EXTRA_MOVES:
					return TextResource.GetString("shop.items.extraMovesBooster.description");
				case GameBoost.TWO_BALLS:
					return TextResource.GetString("shop.items.twoBallsBooster.description");
				case GameBoost.TWO_NUTS:
					return TextResource.GetString("shop.items.twoNutsBooster.description");
				case GameBoost.STARTWITH_PEG_EXPLODING:
					return TextResource.GetString("shop.items.exploding.description");
				case GameBoost.STARTWITH_PEG_SPAWNBALL:
					return TextResource.GetString("shop.items.spawnball.description");
				case GameBoost.STARTWITH_PEG_HIVE:
					return TextResource.GetString("shop.items.hive.description");
				case GameBoost.STARTWITH_PEG_RUBBER:
					return TextResource.GetString("shop.items.rubber.description");
				default:
					throw new ArgumentOutOfRangeException("boost");
			}
		} 
	}
}
