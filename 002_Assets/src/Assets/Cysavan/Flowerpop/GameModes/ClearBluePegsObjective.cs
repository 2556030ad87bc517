/*
 * Implements the level goal where all of the level's required pegs must be cleared and the HUD
 * target score reached, ending with the NutMania bonus. It keeps no state of its own: every check
 * reads LevelData's required-peg count and the HUD score fresh. It also drives an idle hint that
 * highlights blue pegs, and it lets random flowers spawn once no pegs of any kind are left.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes
{
using ObjectiveProgressStatus = ObjectiveProgress.Status;
public class ClearBluePegsObjective : Objective
{
    public override EndBonus EndBonus
    {
        get { return EndBonus.NutMania; }
    }

    public override IconType ObjectiveIcon
    {
        get { return IconType.Flower; }
    }

    public override bool IsObjectiveReached
    {
        // Reached when LevelData reports no required pegs left; a zero or negative count both
        // pass.
        get { return LevelData.NumRequiredPegsLeft() <= 0; }
    }

    public override float PercentOfObjectiveReached
    {
        // Divides the required pegs left by the HUD's required-flower count and multiplies by 100;
        // for example, 5 of 20 left gives 25.
        get { return LevelData.NumRequiredPegsLeft()/((float) LevelData.MainHUD.numRequiredFlowers)*100f; }
    }

    public override bool CheckSlowmoConditions()
    {
        bool slowThresholdReached = LevelData.MainHUD.currentScore >= LevelData.MainHUD.slowScoreThreshold;
        // The count of required pegs left is compared with the HUD's slowScoreThreshold, the same
        // value the score is compared with on the line above.
        bool bluePegsSlowdownThresholdReached = LevelData.NumRequiredPegsLeft() <= LevelData.MainHUD.slowScoreThreshold;
        return slowThresholdReached && bluePegsSlowdownThresholdReached;
    }

    public override bool ShouldRunSlowmo(Ball b, IPeg peg)
    {
        // Adds the score this hit would give to the current score, so the hit that reaches the
        // target can start slow motion; for example, 9000 plus 1500 against a target of 10000
        // passes.
        bool scoreReached = LevelData.MainHUD.currentScore + peg.GetScore(b.gameObject, b.damage) >= LevelData.MainHUD.targetScore;
        // The hit must land on a required peg, at most one required peg may be left, and that peg
        // must not already be scheduled for kill.
        bool willClearAllRequiredPegs = peg.IsRequired() &&
                                        LevelData.NumRequiredPegsLeft() <= 1 &&
                                        !peg.ScheduledForKill();
        return scoreReached && willClearAllRequiredPegs;
    }

    public override bool CheckWinConditions()
    {
        // A win needs both the target score and zero required pegs left.
        var targetScoreReached = LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore;
        var objectivesReached = IsObjectiveReached;
        return targetScoreReached && objectivesReached;
    }

    public override bool ShouldSpawnRandomFlowers()
    {
        // Random flowers appear only after every peg, required or not, is gone.
        return LevelData.NumPegsLeft() <= 0;
    }

    public override string OwlObjectiveText(MapSettings mapSettings)
    {        
        return TextResource.GetStringFormat("levelHelpPopup.levelGoal.clearPegsAndReachScore", mapSettings.StarScore.FirstStar);
    }

    public override string ProgressCounterText(MapSettings mapSettings)
    {
        // Cleared count is the HUD's required total minus the pegs left; for example, 20 required
        // with 5 left gives "15/20".
        int reachedRequiredPegs = LevelData.MainHUD.numRequiredFlowers - LevelData.NumRequiredPegsLeft();
        return reachedRequiredPegs + "/" + LevelData.MainHUD.numRequiredFlowers;
    }

    public override ObjectiveProgress ObjectiveProgress(MapSettings mapSettings)
    {
        return new ObjectiveProgress()
               {
                   ObjectiveOneStatus = (LevelData.MainHUD.currentScore >= mapSettings.StarScore.FirstStar) ? ObjectiveProgressStatus.Complete : ObjectiveProgressStatus.Incomplete,
                   ObjectiveOneText = TextResource.GetStringFormat("levelComplete.objectives.reachScore", mapSettings.StarScore.FirstStar),
                   ObjectiveTwoStatus = (IsObjectiveReached) ? ObjectiveProgressStatus.Complete : ObjectiveProgressStatus.Incomplete,
                   ObjectiveTwoText = TextResource.GetStringFormat("levelComplete.objectives.clearBluePegs", mapSettings.StarScore.FirstStar),
               };
    }

    public override void Idle(IngameTutorialHelper helper)
    {
        // While the player idles, the tutorial helper highlights blue pegs, with 2 passed as its
        // argument.
        helper.HighlightBluePegs(2);
    }

    public override void PopulateGameModeUnlockedPopup(TextMesh info, TextMesh description1, TextMesh description2, UISprite icon)
    {
        info.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearPegsAndReachScore.info");
        description1.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearPegsAndReachScore.description1");
        description2.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearPegsAndReachScore.description2");
    }

    public override ObjectiveViewSetup ObjectiveViewSetup(MapSettings mapSettings)
    {
        return new ObjectiveViewSetup
        {
            IconType = ObjectiveIcon,
            IsTwoLiner = true,
            Line1 = TextResource.GetString("levelPopup.levelGoal.clearPegsAndReachScore.line1"),
            Line2 = TextResource.GetStringFormat("levelPopup.levelGoal.clearPegsAndReachScore.line2", mapSettings.StarScore.FirstStar)
        };
    }
}
}
