/*
 * Implements the level goal where every non-snowcloud peg must be cleared and the HUD target score
 * reached. Init marks each such PegBase as required and stores how many there are. After that,
 * RemainingPegsLeft recounts the survivors from LevelData on every query, and the win, slow-motion
 * and progress-counter methods all build on that recount. The HUD supplies the score and
 * thresholds, and TextResource keys supply every string shown to the player.
 */
using System;
using System.Linq;
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GameModes
{
using ObjectiveProgressStatus = ObjectiveProgress.Status;
public class ClearAllPegsObjective : Objective
{
    /// <summary>
    /// Number of pegs Init flagged as required; it stays 0 until Init runs, and ProgressCounterText
    /// uses it as its denominator.
    /// </summary>
    private int totalRequiredPegs;

    public override EndBonus EndBonus
    {
        get { return EndBonus.Nothing; }
    }

    public override IconType ObjectiveIcon
    {
        get { return IconType.ClearAll; }
    }

    public override bool IsObjectiveReached
    {
        get { return RemainingPegsLeft() <= 0; }
    }

    public override float PercentOfObjectiveReached
    {
        // Divides the required pegs LevelData still reports by the HUD's required-flower count and
        // scales by 100; for example, 3 left of 12 gives 25.
        get { return LevelData.NumRequiredPegsLeft()/((float) LevelData.MainHUD.numRequiredFlowers)*100f; }
    }

    private int RemainingPegsLeft()
    {
        var remainingPegs = LevelData.RemainingPegs();
        // Counts remaining pegs through the RequiredPeg filter, so snowclouds never hold the goal
        // open; with no pegs left the count is 0 and IsObjectiveReached becomes true.
        return remainingPegs.Count(RequiredPeg);
    }

    private bool RequiredPeg(IPeg p)
    {
        // Snowcloud pegs are excluded here and in Init, so both counts agree on which peg types
        // matter.
        if (p.GetPegType() == PegType.SNOWCLOUD)
        {
            return false;
        }
        return true;
    }

    public override void Init()
    {
        this.totalRequiredPegs = 0;
        foreach (IPeg peg in LevelData.RemainingPegs())
        {
            var pegBase = peg as PegBase;
            // Pegs that are not PegBase cannot carry the isRequired flag and are skipped, as are
            // snowclouds; neither adds to the total.
            if (pegBase == null || peg.GetPegType() == PegType.SNOWCLOUD)
            {
                continue;
            }
            pegBase.isRequired = true;
            totalRequiredPegs++;
        }
    }

    public override bool CheckSlowmoConditions()
    {
        // Slow motion is allowed once the score reaches the HUD's slow threshold and at most one
        // required peg remains.
        return LevelData.MainHUD.currentScore >= LevelData.MainHUD.slowScoreThreshold &&
               RemainingPegsLeft() <= 1;
    }

    public override bool ShouldRunSlowmo(Ball b, IPeg peg)
    {
        // Adds to the CheckSlowmoConditions test that the peg being hit has at most one health
        // left; the peg's type is not checked here.
        return LevelData.MainHUD.currentScore >= LevelData.MainHUD.slowScoreThreshold &&
               RemainingPegsLeft() <= 1 &&
               peg.healthLeft() <= 1;
    }

    public override bool CheckWinConditions()
    {
        // Both the HUD target score and the cleared-pegs goal must hold; clearing every peg below
        // the target score does not win.
        var targetScoreReached = LevelData.MainHUD.currentScore >= LevelData.MainHUD.targetScore;
        var objectivesReached = IsObjectiveReached;
        return targetScoreReached && objectivesReached;
    }

    public override bool ShouldSpawnRandomFlowers()
    {
        // This mode never spawns random flowers.
        return false;
    }

    public override void PopulateGameModeUnlockedPopup(TextMesh info, TextMesh description1, TextMesh description2, UISprite icon)
    {
        info.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearAllPegs.info");
        description1.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearAllPegs.description1");
        description2.text = TextResource.GetString("gameModeUnlockedPopup.levelGoal.clearAllPegs.description2");
    }

    public override string OwlObjectiveText(MapSettings mapSettings)
    {   
        return TextResource.GetStringFormat("levelHelpPopup.levelGoal.clearAllPegs", mapSettings.StarScore.FirstStar);
    }

    public override string ProgressCounterText(MapSettings mapSettings)
    {
        // Cleared count is the Init total minus the live recount; for example, 12 flagged and 4
        // left gives "8/12".
        int reachedRequiredPegs = totalRequiredPegs - RemainingPegsLeft();
        return reachedRequiredPegs + "/" + totalRequiredPegs;
    }

    public override ObjectiveViewSetup ObjectiveViewSetup(MapSettings mapSettings)
    {
        return new ObjectiveViewSetup
               {
                   IconType = ObjectiveIcon,
                   IsTwoLiner = true,
                   Line1 = TextResource.GetString("levelPopup.levelGoal.clearAllPegs.line1"),
                   Line2 = TextResource.GetStringFormat("levelPopup.levelGoal.clearAllPegs.line2", mapSettings.StarScore.FirstStar)
               };
    }

    public override ObjectiveProgress ObjectiveProgress(MapSettings mapSettings)
    {
        return new ObjectiveProgress
               {
                   ObjectiveOneStatus = (LevelData.MainHUD.currentScore >= mapSettings.StarScore.FirstStar) ? ObjectiveProgressStatus.Complete : ObjectiveProgressStatus.Incomplete,
                   ObjectiveOneText = TextResource.GetStringFormat("levelComplete.objectives.reachScore", mapSettings.StarScore.FirstStar),
                   ObjectiveTwoStatus = (IsObjectiveReached) ? ObjectiveProgressStatus.Complete : ObjectiveProgressStatus.Incomplete,
                   ObjectiveTwoText = TextResource.GetStringFormat("levelComplete.objectives.clearAllPegs", mapSettings.StarScore.FirstStar)
               };
    }
}
}
