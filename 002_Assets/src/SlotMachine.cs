/*
 * Runs one slot machine's spin cycle. Spin charges SPIN_COST up front, then gets a result either
 * from the server through SlotManager.Spin or locally from RNGHandler. SpinResultDone sets the
 * reel icons, stores the result in lastResult and schedules HandleWin three seconds later.
 * HandleWin applies the rewards, shows the win or loss, highlights reels and clears lastResult.
 * lastResult is the shared state: while it is non-null a result is waiting, and Spin handles it at
 * once instead of starting a new spin. Update counts down SpinTimeout and, if the server stays
 * silent, falls back to a local roll.
 */
using UnityEngine;
using Assets.Cysavan.AdventureFramework.Slot;
using Assets.Cysavan.Flowerpop.Flowerdust;
using Assets.Cysavan.Flowerpop.Enums.Extensions;
using Assets.Cysavan.AdventureFramework.i18n;

public class SlotMachine : SweetMonoBehaviour {
	/// <summary>
	/// Number of seconds SlotManager.Spin gives the server before Update falls back to a local
	/// result.
	/// </summary>
	public static float MAX_SPIN_TIMEOUT = 6f;
	public AlreadyOwnItem ownedItemPopup;
	/// <summary>
	/// Decides how a boost reward is applied. True adds the boost locally; false refreshes boosts
	/// from the server, which has already granted them.
	/// </summary>
	private bool isOffline = false;
	/// <summary>
	/// A value of zero or less means no server reply is pending.
	/// </summary>
	public float SpinTimeout;

	public RNGResult lastResult;
	public DreamMachine machine;
	private float spinCD;

	private void Start() {
		// Registers this machine so SlotManager's static callback can deliver the result here.
		SlotManager.currentSlot = this;
	}

	private void Update() {
		// stops the slot machine from spinning forever
		if(SpinTimeout > 0) {
			SpinTimeout -= Time.deltaTime;
			// With 6 seconds set, this fires on the first frame after about 6 seconds have passed.
			// Passing null makes SpinResultDone roll locally.
			if(SpinTimeout <= 0) {
				Debug.Log("spin timeout");
				SpinResultDone(null);
			}
		}
	}

	private void HandleWin() {
		GameStateContainer.currentState = GameState.RUNNING;
		History.Instance.OkToPopHistory = true; // remove history popup animation stop flag
		if(lastResult == null) {
			machine.ShowLose();
		}
		else {
            #region Achievements 
			// These progress values are below 100, so each call adds increment steps rather than
			// completing the achievement.
			AchievementManager.AchievementProgress("ACraftingNovice", 20);
			AchievementManager.AchievementProgress("ACraftingApprentice", 5);
			AchievementManager.AchievementProgress("ACraftingMaster", 2);
            #endregion

			if (lastResult.Boost != null) {
				if(isOffline) {
					BoostManager.AddBoost(lastResult.BoostAmount, (GameBoost)lastResult.Boost.Value);
				}
				else {
					BoostManager.Refresh();
				}
			}
			// A non-null GiftId marks an item the player already owns, so nothing is unlocked and
			// the popup below is shown instead.
			if(lastResult.GiftId == null) {
				AvatarService.UnlockAvatar(lastResult.Head, lastResult.Body, lastResult.Extra);
			}
			// Texture- or Extra-only wins count as wins but keep the default BASIC dress as the
			// item to display.
			bool hasWin = lastResult.Texture != null || lastResult.Head != null || lastResult.Body != null || lastResult.Extra != null || lastResult.Boost != null || lastResult.DustWin > 0;
			if(hasWin) {
				GameCenterLeaderboardManager.UpdateSpinWin();
				// Spin got an item win
				IWinnableItem winnableItem = WinnableItemFactory.GetDress(AvatarOutfit.BASIC);
				// Priority order is Body, then Head, then Boost, then dust. A result with both
				// Body and Boost shows the dress.
				if(lastResult.Body != null) {
					winnableItem = WinnableItemFactory.GetDress((AvatarOutfit)lastResult.Body.Value);
				}
				else if(lastResult.Head != null) {
					winnableItem = WinnableItemFactory.GetHead((AvatarHead)lastResult.Head.Value);
				}
				else if(lastResult.Boost != null) {
					winnableItem = WinnableItemFactory.GetBooster((GameBoost)lastResult.Boost.Value);
				}
				else if(lastResult.DustWin > 0) {
					winnableItem = WinnableItemFactory.GetDust();
				}
				machine.ShowWin(winnableItem);

				// win text for anouncement panel
				machine.AnnounceWin(GetWonText());

				if(lastResult.GiftId != null) { // already own gift !
					ownedItemPopup.Open(TextResource.GetString("slotMachine.win.alreadyOwned.topic"), winnableItem, (long)lastResult.GiftId);
				}
			}
			else {
				machine.ShowLose();
			}
			// update dust display
			// sets win dust in display if the spin result is good, minus spin cost if the user won nothing but a dust win of 0
			if(lastResult.DustWin > 0) {
				machine.ChangeDust(0);
			}
			else {
				machine.SetDust();
			}

			// highlight the winning item
			foreach(MachineReel reel in machine.reels) {
				if(hasWin) {
					// Dust is checked before boost, so a result with both highlights only the
					// reels showing the dust icon.
					if(lastResult.DustWin > 0) {
						if(reel.activeObject != reel.dustIcon) {
							reel.HideIcon();
						}
						else {
							reel.ShowWinEffect();
						}
					}
					else if(lastResult.Boost != null) {
						if(reel.activeObject != reel.boostIcon) {
							reel.HideIcon();
						}
						else {
							reel.ShowWinEffect();
						}
					}
					else {
						reel.ShowWinEffect();
					}
				}
				else {
					reel.HideIcon();
				}
			}
		}

		// Clearing the result lets the next Spin call start a fresh spin instead of handling this
		// one again.
		lastResult = null;
	}

	private string GetWonText() {
		// An empty text is returned because the already-owned popup reports gifts instead.
		if(lastResult.GiftId != null) {
			return string.Empty;
		}

		// body
		if(lastResult.Body != null) {
			// An outfit value not listed here falls through to the head, boost and dust checks.
			switch((AvatarOutfit)lastResult.Body.Value) {
				case AvatarOutfit.STD:
					return TextResource.GetString("slotMachine.win.outfits.standard");
				case AvatarOutfit.SURFER:
					return TextResource.GetString("slotMachine.win.outfits.surfer");
				case AvatarOutfit.LUMBERJACK:
					return TextResource.GetString("slotMachine.win.outfits.lumberjack");
				case AvatarOutfit.PIRATE:
					return TextResource.GetString("slotMachine.win.outfits.pirate");
				case AvatarOutfit.KNIGHT:
					return TextResource.GetString("slotMachine.win.outfits.knight");
				case AvatarOutfit.BASIC:
					return TextResource.GetString("slotMachine.win.outfits.basic");
				case AvatarOutfit.ONEPIECE:
					return TextResource.GetString("slotMachine.win.outfits.onepiece");
				case AvatarOutfit.FARMER:
					return TextResource.GetString("slotMachine.win.outfits.farmer");
				case AvatarOutfit.PUMPKIN:
					return TextResource.GetString("slotMachine.win.outfits.pumpkin");
				case AvatarOutfit.DRACULA:
					return TextResource.GetString("slotMachine.win.outfits.dracula");
				case AvatarOutfit.WEREWOLF:
					return TextResource.GetString("slotMachine.win.outfits.werewolf");
				case AvatarOutfit.MUMMY:
					return TextResource.GetString("slotMachine.win.outfits.mummy");
				case AvatarOutfit.SNOWMAN:
					return TextResource.GetString("slotMachine.win.outfit.snowman");
				case AvatarOutfit.VIKING:
					return TextResource.GetString("slotMachine.win.outfit.viking");
				case AvatarOutfit.ESKIMO:
					return TextResource.GetString("slotMachine.win.outfit.eskimo");
				case AvatarOutfit.FIREFIGTH:
					return TextResource.GetString("slotMachine.win.outfit.sheriff");
				case AvatarOutfit.HUNTER:
					return TextResource.GetString("slotMachine.win.outfit.hunter");
				case AvatarOutfit.COBRA:
					return TextResource.GetString("slotMachine.win.outfit.cobra");
				case AvatarOutfit.VAGABOND:
					return TextResource.GetString("slotMachine.win.outfit.vagabond");
				case AvatarOutfit.CANDY:
					return TextResource.GetString("slotMachine.win.outfit.candy");
				case AvatarOutfit.UNICORN:
					return TextResource.GetString("slotMachine.win.outfit.unicorn");
				case AvatarOutfit.ICECREAM:
					return TextResource.GetString("slotMachine.win.outfit.icecream");
			}
		}

		// head
		if(lastResult.Head != null) {
			switch((AvatarHead)lastResult.Head.Value) {
				case AvatarHead.STD:
					return TextResource.GetString("slotMachine.win.heads.standard");
				case AvatarHead.SURFER:
					return TextResource.GetString("slotMachine.win.heads.surfer");
				case AvatarHead.LUMBERJACK:
					return TextResource.GetString("slotMachine.win.heads.lumberjack");
				case AvatarHead.PIRATE:
					return TextResource.GetString("slotMachine.win.heads.pirate");
				case AvatarHead.KNIGHT:
					return TextResource.GetString("slotMachine.win.heads.knight");
				case AvatarHead.ONEPIECE:
					return TextResource.GetString("slotMachine.win.heads.onepiece");
				case AvatarHead.FARMER:
					return TextResource.GetString("slotMachine.win.heads.farmer");
				case AvatarHead.PUMPKIN:
					return TextResource.GetString("slotMachine.win.heads.pumpkin");
				case AvatarHead.DRACULA:
					return TextResource.GetString("slotMachine.win.heads.dracula");
				case AvatarHead.MUMMY:
					return TextResource.GetString("slotMachine.win.heads.mummy");
				case AvatarHead.WEREWOLF:
					return TextResource.GetString("slotMachine.win.heads.werewolf");
				case AvatarHead.SNOWMAN:
					return TextResource.GetString("slotMachine.win.heads.snowman");
				case AvatarHead.VIKING:
					return TextResource.GetString("slotMachine.win.heads.viking");
				case AvatarHead.ESKIMO:
					return TextResource.GetString("slotMachine.win.heads.eskimo");
				case AvatarHead.FIREFIGTH:
					return TextResource.GetString("slotMachine.win.heads.sheriff");
				case AvatarHead.HUNTER:
					return TextResource.GetString("slotMachine.win.heads.hunter");
				case AvatarHead.COBRA:
					return TextResource.GetString("slotMachine.win.heads.cobra");
				case AvatarHead.VAGABOND:
					return TextResource.GetString("slotMachine.win.heads.vagabond");
				case AvatarHead.CANDY:
					return TextResource.GetString("slotMachine.win.heads.candy");
				case AvatarHead.UNICORN:
					return TextResource.GetString("slotMachine.win.heads.unicorn");
				case AvatarHead.ICECREAM:
					return TextResource.GetString("slotMachine.win.heads.icecream");
			}
		}

		// boost
		if(lastResult.Boost != null) {
			GameBoost boost = (GameBoost)lastResult.Boost.Value;
			return boost.ToSlotMachineWinText(lastResult.BoostAmount);
		}

		if(lastResult.DustWin > 0) {
			// The text uses the FlowerDust balance divided by 1000, not DustWin, e.g. 2500
			// displays as 2.5.
			return TextResource.GetStringFormat("slotMachine.win.flowerdust", lastResult.FlowerDust / 1000f);
		}

		return string.Empty;
	}

	public void Spin() {
		// don't spin if spin cooldown
		if(machine.spinCooldown > 0f) {
			return;
		}

		// handle current win (won already, but without handling)
		if(lastResult != null) {
			CancelInvoke("HandleWin");
			HandleWin();
			return;
		}

		// Get new spin result
		if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated) {
			isOffline = false;
			if(FlowerDustManager.Instance.TotalDust < SlotManager.SPIN_COST) {
				return;
			}

			// spin online
		}
		else {
			isOffline = true;
		}

		// set resulting dust early

		machine.ChangeDust(-SlotManager.SPIN_COST);
		FlowerDustManager.UseDustOffline(SlotManager.SPIN_COST);

		// spin
		if(!isOffline) {
			SlotManager.Spin(this);
		}
		else { // spin offline
			isOffline = true;
			RNGResult result = RNGHandler.Instance.Spin(AdventureFrameworkGrandWizard.Instance.user);

			SpinResultDone(result);
		}
	}

	/// <summary>
	/// Zeroing SpinTimeout stops the Update fallback.
	/// </summary>
	public void SpinResultDone(RNGResult result) {
		SpinTimeout = 0;
		// Ignores a second result while one is waiting, such as a late server reply arriving after
		// the timeout has already rolled locally.
		if(lastResult != null) {
			return;
		}

		// A null result comes from a timeout or a missing response. The local roll then re-enters
		// this method with a non-null result.
		if(result == null) {
			isOffline = true;
			RNGResult rngResult = RNGHandler.Instance.Spin(AdventureFrameworkGrandWizard.Instance.user);
			SpinResultDone(rngResult);
			return;
		}

		// update reels
		int i = 0;
		foreach(MachineReel reel in machine.reels) {
			// i is incremented inside the call, so reel 0 gets Symbols[0] with a 0.15 delay and
			// reel 1 gets Symbols[1] with 0.30. Symbols must have at least one entry per reel.
			reel.SetIcon(result.Symbols[i++], 0.15f * i);
		}

		lastResult = result;

		// The three-second delay gives the staggered reel animations time to finish before rewards
		// are shown.
		Invoke("HandleWin", 3f);
		UserPrefs.SetInt("FlowerDustTutorial", 2);
	}
}
