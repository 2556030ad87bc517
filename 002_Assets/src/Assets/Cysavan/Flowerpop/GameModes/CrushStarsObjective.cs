/*
 * Objective for levels measured by a custom quantity tracked on MainHUD. The goal size comes from
 * MapSettings.CustomQuantifiableGoal for texts and the counter, and from
 * MainHUD.targetQuantifiableGoal for the percentage. The objective is reached when
 * CustomScoreRemaining is at or below zero. Winning also needs the target score and every ball
 * used up. Slow motion and random flower spawning are switched off in this mode, and the
 * unlocked-game-mode popup is left untouched.
 */
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes {
    public class CrushStarsObjective : Objective {
        public override EndBonus EndBonus { get { return EndBonus.StarMania; } }

        public override IconType ObjectiveIcon { get { return IconType.Star; } }

        public override bool IsObjectiveReached {
            get {
                // Zero or a negative remaining amount both count as reached.
                return LevelData.MainHUD.CustomScoreRemaining() <= 0;
            }
        }

        public override float PercentOfObjectiveReached {
			get {
				// Share of the goal as a percentage: 6 counted out of a goal of 8 gives 75.
				// Nothing clamps it, so going past the goal yields more than 100.
				return ((float)LevelData.MainHUD.customQuantifiableScore / (float)LevelData.MainHUD.targetQuantifiableGoal) * 100f;
			}
		}

        public override bool CheckSlowmoConditions() {
            return false;
        }

        public override bool ShouldSpawnRandomFlowers() {
            return false;
        }

        public override bool ShouldRunSlowmo(Ball b, IPeg peg) {
            return false;
        }

        public override bool CheckWinConditions() {
            bool currentScoreIsOk = LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore;
            bool objectiveIsOk = IsObjectiveReached;
            // The level counts as won only after the last ball is spent: none left in the HUD's
            // stock and none still alive on the board.
            bool noBallsLeft = (LevelData.MainHUD.NumBalls <= 0) && (LevelData.NumBallsAlive() <= 0);

            return currentScoreIsOk && objectiveIsOk && noBallsLeft;
        }

        public override void PopulateGameModeUnlockedPopup(
                    TextMesh info, TextMesh description1,
                    TextMesh description2, UISprite icon) {

        }

        public override string OwlObjectiveText(MapSettings mapSettings) {
            return Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelHelpPopup.levelGoal.crushStars", mapSettings.CustomQuantifiableGoal, mapSettings.StarScore.FirstStar);
        }

        public override string ProgressCounterText(MapSettings mapSettings) {
            // Derived from the goal and the remaining amount: a goal of 10 with 4 remaining shows
            // "6/10".
            int crushed = (mapSettings.CustomQuantifiableGoal - LevelData.MainHUD.CustomScoreRemaining());
            return "" + crushed + "/" + mapSettings.CustomQuantifiableGoal;
        }
		
		public override ObjectiveProgress ObjectiveProgress(MapSettings mapSettings) {
			// Objective one checks the first-star score; objective two follows IsObjectiveReached
			// and its text is formatted with the goal size.
			return new ObjectiveProgress() {
				ObjectiveOneStatus = LevelData.MainHUD.currentScore >= mapSettings.StarScore.FirstStar ? Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Complete : Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Incomplete,
				ObjectiveOneText = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelComplete.objectives.reachScore", mapSettings.StarScore.FirstStar),
				ObjectiveTwoStatus = IsObjectiveReached ? Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Complete : Assets.Cysavan.Flowerpop.GameModes.ObjectiveProgress.Status.Incomplete,
				ObjectiveTwoText = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelComplete.objectives.crushStars", mapSettings.CustomQuantifiableGoal)
			};
		}

		public override ObjectiveViewSetup ObjectiveViewSetup (MapSettings mapSettings) {
			return new ObjectiveViewSetup() {
				IconType = ObjectiveIcon,
				IsTwoLiner = true,
				Line1 = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelPopup.levelGoal.crushStars.line1", mapSettings.CustomQuantifiableGoal),
				Line2 = Assets.Cysavan.AdventureFramework.i18n.TextResource.GetStringFormat("levelPopup.levelGoal.crushStars.line2", mapSettings.StarScore.FirstStar)
			};
		}
    }
}
