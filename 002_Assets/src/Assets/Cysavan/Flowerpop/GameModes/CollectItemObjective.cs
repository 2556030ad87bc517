/*
 * Objective for levels won by clearing every required peg while also reaching the HUD's target
 * score. It keeps no state of its own and reads everything from the static LevelData and its
 * MainHUD, so each property and method recomputes from live game values on every call. Win and
 * slow-motion checks count the required pegs left through LevelData.NumRequiredPegsLeft. The
 * popup, help and completion texts come from TextResource keys, some formatted with the first-star
 * score from MapSettings.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes {
    class CollectItemObjective : Objective {

        public override EndBonus EndBonus { get { return EndBonus.NutMania; } }

        public override IconType ObjectiveIcon { get { return IconType.Acorn; } }

        public override bool IsObjectiveReached { get {
            // Reached as soon as no required pegs remain; a count below zero also counts as
            // reached.
            return LevelData.NumRequiredPegsLeft() <= 0;
        } }

        public override float PercentOfObjectiveReached {
			get {
				return (float)LevelData.NumRequiredPegsLeft() / (float)LevelData.MainHUD.numRequiredFlowers * 100f;
			}
		}

        public override bool CheckSlowmoConditions() {
            // True only when the current score has reached slowScoreThreshold and the number of
            // required pegs left is at or below that same threshold value.
            return (LevelData.MainHUD.currentScore >= LevelData.MainHUD.slowScoreThreshold &&
                          LevelData.NumRequiredPegsLeft() <= LevelData.MainHUD.slowScoreThreshold);
        }

        public override bool ShouldRunSlowmo(Ball b, IPeg peg) {
            // Per-hit slow motion is never requested in this mode, so CheckSlowmoConditions is the
            // only slow-motion check here that can return true.
            return false;
        }

        public override bool CheckWinConditions() {
            // Both goals must hold: clearing all required pegs with too low a score does not win,
            // and neither does a high score with required pegs left.
            bool currentScoreIsOk = LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore;
            bool requiredFlowersIsOk = IsObjectiveReached;

            return currentScoreIsOk && requiredFlowersIsOk;
        }

        public override bool ShouldSpawnRandomFlowers() {
            // Extra flowers are asked for only once no pegs of any kind are left, not when just
            // the required ones are gone.
            return LevelData.NumPegsLeft() <= 0;
        }

        public override void PopulateGameModeUnlockedPopup(
                TextMesh info, TextMesh description1,
                TextMesh description2, UISprite icon) {
            info.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.collectItem.info");
			description1.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.collectItem.description1");
			description2.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.collectItem.description2");
        }

        public override string OwlObjectiveText(MapSettings mapSettings) {
            // The first-star score from MapSettings is the only format argument passed to the help
            // text.
            return Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelHelpPopup.levelGoal.collectItem", mapSettings.StarScore.FirstStar);
        }

        public override string ProgressCounterText(MapSettings mapSettings) {
            // Holds the number collected so far. With 12 required and 3 left the
            // text reads "9/12".
            int collected = (LevelData.MainHUD.numRequiredFlowers - LevelData.NumRequiredPegsLeft());
            return "" + collected + "/" + LevelData.MainHUD.numRequiredFlowers;
        }
		
		public override ObjectiveViewSetup ObjectiveViewSetup(MapSettings mapSettings) {
			return new ObjectiveViewSetup() {
				IconType = ObjectiveIcon,
				IsTwoLiner = true,
				Line1 = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("levelPopup.levelGoal.collectItem.line1"),
				Line2 = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelPopup.levelGoal.collectItem.line2", mapSettings.StarScore.FirstStar)
			};
		}
		
		public override ObjectiveProgress ObjectiveProgress(MapSettings mapSettings) {
			// Objective one is complete once the score reaches the first-star score, and objective
			// two mirrors IsObjectiveReached; both are evaluated at the moment this is called.
			return new ObjectiveProgress() {
				ObjectiveOneStatus = LevelData.MainHUD.currentScore >= mapSettings.StarScore.FirstStar ? Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Complete : Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Incomplete,
				ObjectiveOneText = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelComplete.objectives.reachScore", mapSettings.StarScore.FirstStar),
				ObjectiveTwoStatus = IsObjectiveReached ? Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Complete : Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Incomplete,
				ObjectiveTwoText = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("levelComplete.objectives.collectItem")
			};
		}

        public override void Idle(IngameTutorialHelper helper) {
			// Hint run while the player is idle: it calls the helper's blue-peg highlight, passing
			// 0.9f.
			helper.HighlightBluePegs(0.9f);
		}
    }
}
