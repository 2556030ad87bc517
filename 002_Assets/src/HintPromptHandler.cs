/*
 * Picks a hint to show after a level is failed. LevelFailed records which objectives were missed,
 * and by what percentage, in the Fails history, then calls DeterminePrompt on the newest entry.
 * GetAppropriatePrompts ranks the candidate prompts by weight, lowest first. DeterminePrompt takes
 * the first one not shown in the last ten minutes and SetHintText loads its text into HintText.
 * PromptTimes is kept across levels, while CompletedOrLeft empties only Fails.
 */
using System.Collections.Generic;
using Assets.Cysavan.AdventureFramework.i18n;

public class HintPromptHandler
{
    public enum FailedObjective
    {
        ScoreNotReached,
        BluePegsNotCleared,
        StarsNotCrushed
    }

    /// <summary>
    /// Each name except none is put verbatim into the text key, so renaming a member also changes
    /// which localized string is looked up.
    /// </summary>
    public enum PromptType
    {
        none,
        rememberBluePegs,
        rememberNutHit,
        rememberStarcrush,
        rememberBoosterGeneral,
        rememberBoosterAim
    }

    public class FailInfo
    {
        public List<GameBoost> UsedBoosts;
        public Dictionary<FailedObjective, float> FailedObjectives;
        public float PlayTime;

        public FailInfo(Dictionary<FailedObjective, float> failedObjectives, float playTime, List<GameBoost> usedBoosts = null)
        {
            FailedObjectives = failedObjectives;
            PlayTime = playTime;
            UsedBoosts = usedBoosts;
        }
    }

    /// <summary>
    /// Levels failed in a row since the last completion or exit; DeterminePrompt trims it once it
    /// grows past ten entries.
    /// </summary>
    public static List<FailInfo> Fails = new List<FailInfo>();

    /// <summary>
    /// Holds the Time.time of the last display for each prompt; DeterminePrompt uses it for the
    /// ten-minute cooldown.
    /// </summary>
    public static Dictionary<PromptType, float> PromptTimes = new Dictionary<PromptType, float>();

    public static string HintText { get; set; }

    /// <summary>
    /// The key is built from the enum name, for example rememberNutHit gives
    /// "levelFaildPopup.hintText.rememberNutHit", and the display time is stamped even when the
    /// lookup finds nothing.
    /// </summary>
    public static void SetHintText(PromptType prompt)
    {
        // get corresponding text
        HintText = TextResource.GetString(string.Format("levelFaildPopup.hintText.{0}", prompt));

        // update prompt time
        if (PromptTimes.ContainsKey(prompt))
        {
            PromptTimes[prompt] = UnityEngine.Time.time;
        }
        else
        {
            PromptTimes.Add(prompt, UnityEngine.Time.time);
        }
    }

    /// <summary>
    /// Expects at least one entry in Fails, which LevelFailed adds just before calling it.
    /// </summary>
    public static void DeterminePrompt()
    {
        var prompt = PromptType.none;

        // gather all prompts
        var latestFailWithLowWeightPromptType = Fails[Fails.Count - 1];
        var appropriatePrompts = GetAppropriatePrompts(latestFailWithLowWeightPromptType);

        // check times & chose fresh one
        for (var i = 0; i < appropriatePrompts.Count; i++)
        {
            var key = appropriatePrompts.Values[i];
            var weigth = appropriatePrompts.Keys[i];

            // A prompt is fresh if it was never shown or was shown more than 600 seconds ago.
            // Because keys are ascending, the first fresh one wins. If none is fresh, HintText
            // keeps the empty value set by LevelFailed.
            if (!PromptTimes.ContainsKey(key) || UnityEngine.Time.time - PromptTimes[key] > 10f * 60f)
            {
                prompt = key;
                break;
            }
        }

        // apply prompt
        if (prompt != PromptType.none)
        {
            SetHintText(prompt);
        }

        // clean up fails
        if (Fails.Count > 10)
        {
            // At eleven entries the five oldest are dropped, leaving six.
            Fails.RemoveRange(0, 5);
        }
    }

    /// <summary>
    /// Lower keys mean more urgent prompts. Example: score at 40%, blue pegs at 40% and no boosts
    /// used gives keys 2 aim, 3 general, 40 nut hit and 40.001 blue pegs, so the aim prompt comes
    /// first.
    /// </summary>
    private static SortedList<float, PromptType> GetAppropriatePrompts(FailInfo fail)
    {
        // sort faild objectives by percentage held by key and sort the prompts by the lowest percentage
        var objectivesByPercentage = fail.FailedObjectives;

        var result = new SortedList<float, PromptType>();

        if (objectivesByPercentage.ContainsKey(FailedObjective.ScoreNotReached))
        {
            result.Add(objectivesByPercentage[FailedObjective.ScoreNotReached], PromptType.rememberNutHit);
        }
        if (objectivesByPercentage.ContainsKey(FailedObjective.BluePegsNotCleared))
        {
            var weight = objectivesByPercentage[FailedObjective.BluePegsNotCleared];
            // SortedList rejects duplicate keys, so a tied percentage is nudged upward by 0.001
            // until it is free, placing it after the earlier objective.
            while (result.ContainsKey(weight))
                weight = weight + 0.001f;
            result.Add(weight, PromptType.rememberBluePegs);
        }
        if (objectivesByPercentage.ContainsKey(FailedObjective.StarsNotCrushed))
        {
            var weight = objectivesByPercentage[FailedObjective.StarsNotCrushed];
            while (result.ContainsKey(weight))
                weight = weight + 0.001f;
            result.Add(weight, PromptType.rememberStarcrush);
        }
        // A null boost list adds neither booster prompt. An empty list adds both, since it also
        // lacks EXTENDED_GUIDE.
        if (fail.UsedBoosts != null && fail.UsedBoosts.Count == 0)
        {
            result.Add(3f, PromptType.rememberBoosterGeneral);
        }
        if (fail.UsedBoosts != null && !fail.UsedBoosts.Contains(GameBoost.EXTENDED_GUIDE))
        {
            result.Add(2f, PromptType.rememberBoosterAim);
        }

        return result;
    }

    public static void LevelFailed(float playTime, float percentOfScore, LevelGoals objective,
                                   float percentOfQuantifiableGoal = float.PositiveInfinity,
                                   List<GameBoost> usedBoosts = null)
    {
        // reset text
        HintText = string.Empty;

        // log fail
        var objectivesAndPercentage = new Dictionary<FailedObjective, float>();

        // Only objectives below 100% are logged; the default of positive infinity keeps the
        // quantifiable goal out entirely.
        if (percentOfScore < 100f)
        {
            objectivesAndPercentage.Add(FailedObjective.ScoreNotReached, percentOfScore);
        }
        if (percentOfQuantifiableGoal < 100f)
        {
            if (objective == LevelGoals.ClearBluePegs)
            {
                objectivesAndPercentage.Add(FailedObjective.BluePegsNotCleared, percentOfQuantifiableGoal);
            }
            if (objective == LevelGoals.CrushStars)
            {
                objectivesAndPercentage.Add(FailedObjective.StarsNotCrushed, percentOfQuantifiableGoal);
            }
        }

        Fails.Add(new FailInfo(objectivesAndPercentage, playTime, usedBoosts));

        // determine prompt
        DeterminePrompt();
    }

    /// <summary>
    /// Only the fail history is cleared; prompt cooldowns in PromptTimes carry over to the next
    /// level.
    /// </summary>
    public static void CompletedOrLeft()
    {
        Fails.Clear();
    }
}
