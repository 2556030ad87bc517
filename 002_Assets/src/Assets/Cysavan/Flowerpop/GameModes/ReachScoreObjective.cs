/*
 * Objective for levels where only score counts. It is reached once the current score meets the
 * HUD's target score and no balls remain in stock or in play. Progress is the score divided by the
 * target, and there is no counter text. The level view and the completion screen each show a
 * single score objective built from the first-star score.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes {
    class ReachScoreObjective : Objective {

        public override EndBonus EndBonus { get { return EndBonus.NutMania; } }

        public override IconType ObjectiveIcon { get { return IconType.Score; } }

        public override bool IsObjectiveReached {
            get {
                // All three conditions must hold, so passing the target does not end the level by
                // itself; the check only becomes true after the last ball is gone.
                return (LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore &&
                    (LevelData.MainHUD.NumBalls <= 0) &&
                    (LevelData.NumBallsAlive() <= 0));
            }
        }

        public override bool CheckSlowmoConditions() {
            return false;
        }

        public override float PercentOfObjectiveReached {
			get {
				// For example, 1500 out of a 3000 target gives 50. There is no clamp, so exceeding
				// the target gives more than 100.
				return ((float)LevelData.MainHUD.currentScore / (float)LevelData.MainHUD.targetScore) * 100f;
			}
		}

        public override bool ShouldRunSlowmo(Ball b, IPeg peg) {
            return false;
        }

        public override bool CheckWinConditions() {
            // The win check is the objective itself, with no separate score test.
            return IsObjectiveReached;
        }

        public override bool ShouldSpawnRandomFlowers() {
            // Asks for random flowers one peg earlier than CollectItemObjective does, when at most
            // one peg of any kind is left.
            return LevelData.NumPegsLeft() <= 1;
        }

        public override void PopulateGameModeUnlockedPopup(
                TextMesh info, TextMesh description1,
                TextMesh description2, UISprite icon) {
            info.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.reachScore.info");
            description1.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.reachScore.description1");
            description2.text = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("gameModeUnlockedPopup.levelGoal.reachScore.description2");
        }

        public override string OwlObjectiveText(MapSettings mapSettings) {
            return Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelHelpPopup.levelGoal.reachScore", mapSettings.StarScore.FirstStar);
        }

        public override string ProgressCounterText(MapSettings mapSettings) {
            return null; //no counter/progress bar here
        }
		
		public override ObjectiveViewSetup ObjectiveViewSetup(MapSettings mapSettings) {
			// Only Line1 is set, so IsTwoLiner keeps its default.
			return new ObjectiveViewSetup() {
				IconType = ObjectiveIcon,
				Line1 = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelPopup.levelGoal.reachScore", mapSettings.StarScore.FirstStar),
			};
		}
		
		public override ObjectiveProgress ObjectiveProgress(MapSettings mapSettings) {
			// Only objective one is filled; objective two keeps NotApplicable and a null text.
			return new ObjectiveProgress() {
				ObjectiveOneStatus = LevelData.MainHUD.currentScore >= mapSettings.StarScore.FirstStar ? Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Complete : Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Incomplete,
				ObjectiveOneText = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelComplete.objectives.reachScore", mapSettings.StarScore.FirstStar),
			};
		}
    }
}
