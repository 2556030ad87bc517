/*
 * Describes one level's rules: ball limits, star thresholds, goal and its Objective, background,
 * allowed boosts and two flags. It is built either from code defaults or from a level's JSON
 * object. Serialize writes the same keys back, so a loaded map can be edited and saved in the
 * layout that the JSON constructor reads.
 */
using System;
using System.Linq;
using Assets.Cysavan.Flowerpop.GameModes;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class MapSettings: UnityEngine.Object
{
    public int MaxBalls;
    /// <summary>
    /// Only the code-built constructors keep this default of 1; the JSON constructor always
    /// overwrites it.
    /// </summary>
    public int MaxBallsAtOnce = 1;
    public LevelStars StarScore;
    public LevelGoals Goal;
    public BackgroundType Background;
    public int CustomQuantifiableGoal;
    public bool SpecialName;

	public bool NutsOnCBC;
    public bool PreventObjectiveHelp;

    public LevelBoosts LevelBoosts = new LevelBoosts();

    public MapSettings(int maxBalls, string levelName, LevelStars starScore, LevelGoals goal)
    {
        this.MaxBalls = maxBalls;
        this.LevelName = levelName;
        this.StarScore = starScore;
        this.Goal = goal;
        // The Objective is derived from the goal only in the constructors, so changing Goal later
        // does not rebuild it.
        this.Objective = Objective.Create(goal);
    }

    public MapSettings(int maxBalls, string levelName, LevelStars starScore, LevelGoals goal, int numNutHits)
        : this(maxBalls, levelName, starScore, goal)
    {
        // The extra argument sets CustomQuantifiableGoal, which is saved under the NumNutHits key.
        this.CustomQuantifiableGoal = numNutHits;
    }

    public MapSettings(JObject jObj, int index)
    {
        // A stored name marks the level as specially named, so Serialize writes it back; otherwise
        // the name comes from the index. Either way it is lowercased.
        if (jObj["LevelName"] != null)
        {
            this.LevelName = (string) jObj["LevelName"];
            this.SpecialName = true;
        }
        else
        {
            this.LevelName = "level " + index;
        }
        LevelName = LevelName.ToLower();
        
        // These keys are read with no presence check, unlike Background, NutsOnCBC and NoHelp,
        // which keep their defaults when absent.
        this.MaxBalls = (int) jObj["MaxBalls"];
        this.Goal = (LevelGoals) (int) jObj["Goal"];
        this.Objective = Objective.Create(Goal);
        if (jObj["Background"] != null)
        {
            this.Background = (BackgroundType) (int) jObj["Background"];
        }

        this.MaxBallsAtOnce = (int) jObj["MaxBallsAtOnce"];

        this.CustomQuantifiableGoal = (int) jObj["NumNutHits"];

        // Read as an array of at least three numbers, in first, second, third star order.
        var starScore = (JArray) jObj["StarScore"];
        this.StarScore.FirstStar = (int) starScore[0];
        this.StarScore.SecondStar = (int) starScore[1];
        this.StarScore.ThirdStar = (int) starScore[2];

        // Names match GameBoost case-insensitively, are padded with NONE and are cut to three. One
        // listed boost fills the first slot and leaves the other two NONE, a fourth boost is
        // dropped, and an unknown name makes Enum.Parse throw.
        var boosts = (  jObj["AllowedBoosts"] ?? Enumerable.Empty<JToken>()).Select(token =>
                                               (GameBoost) Enum.Parse(typeof(GameBoost), (string) token, true))
                    .Concat(Enumerable.Repeat(GameBoost.NONE, 3)).Take(3).ToArray();
        LevelBoosts.First = boosts[0];
        LevelBoosts.Second = boosts[1];
        LevelBoosts.Third = boosts[2];
        
		if (jObj["NutsOnCBC"] != null)
        {
            this.NutsOnCBC = (bool) jObj["NutsOnCBC"];
        }
        if (jObj["NoHelp"] != null)
        {
            this.PreventObjectiveHelp = (bool) jObj["NoHelp"];
        }
    }

    public string LevelName { get; set; }

    public Objective Objective { get; private set; }

    public JObject Serialize()
    {
        var result = new JObject();
        // Only specially named levels store their name, since the others regain it from their
        // index on load.
        if (this.SpecialName)
        {
            result.Add("LevelName", LevelName);
        }
        result.Add(new JProperty("MaxBalls", MaxBalls));
        result.Add(new JProperty("StarScore", new[] {StarScore.FirstStar, StarScore.SecondStar, StarScore.ThirdStar}));
        result.Add(new JProperty("Goal", Goal));
        if (this.Background != BackgroundType.Standard)
        {
            result.Add(new JProperty("Background", Background));
        }

        result.Add(new JProperty("MaxBallsAtOnce", MaxBallsAtOnce));
        result.Add(new JProperty("NumNutHits", CustomQuantifiableGoal));
        // Only non-NONE slots are listed; the reader's NONE padding restores the empty slots.
        result.Add("AllowedBoosts", new JArray(LevelBoosts.AllowedBoosts()));
		result.Add ("NutsOnCBC", NutsOnCBC);
        result.Add("NoHelp", PreventObjectiveHelp);
        return result;
    }
}
