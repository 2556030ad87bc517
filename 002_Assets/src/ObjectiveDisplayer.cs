/*
 * Fills the one or two objective panels of a level with status marks and text and colours their
 * backgrounds by completion. Both DisplayObjectiveLabels and ColorBackgrounds ask the map's
 * objective for progress afresh. The second panel appears only when its status is applicable.
 */
using Assets.Cysavan.Flowerpop.GameModes;
using UnityEngine;

public class ObjectiveDisplayer
{
	private readonly GameObject objectiveOne;
	private readonly GameObject objectiveTwo;
	
	private const string FailedSprite = "¤";
	private const string OkSprite = "^";
	
	private static readonly Color CompleteTintBG = new Color(0, 1, 0.2965517f, 0.588235294f);
    private static readonly Color CompleteTintGradient = new Color(1, 0.9724138f, 0f);
    private static readonly Color CompleteLine = new Color(0.1433824f, 0.3823529f, 0.2102941f);
    private static readonly Color UnCompleteTintBG = new Color(1, 0.08088237f, 0.08088237f, 0.588235294f);
    private static readonly Color UnCompleteTintGradient = new Color(1, 0.5276396f, 0.2132353f);
    private static readonly Color UnCompleteLine = new Color(0.3676471f, 0.1540874f, 0.1578784f);

	public ObjectiveDisplayer(GameObject objectiveOne, GameObject objectiveTwo)
	{
		this.objectiveOne = objectiveOne;
		this.objectiveTwo = objectiveTwo;
	}
	
	public void DisplayObjectiveLabels(MapSettings settings, string levelGoal)
	{
		// Hides the second panel first so it stays hidden on the early return below.
		NGUITools.SetActive(objectiveTwo, false);
		
		var objectiveProgress = settings.Objective.ObjectiveProgress(settings);
		
		objectiveOne.GetComponentInChildren<TextMesh>().text = string.Format("{0} {1}", SetChecker(objectiveProgress.ObjectiveOneStatus), objectiveProgress.ObjectiveOneText);

		if(objectiveProgress.ObjectiveTwoStatus == ObjectiveProgress.Status.NotApplicable)
		{
			return;
		}
		
		NGUITools.SetActive(objectiveTwo, true);
		objectiveTwo.GetComponentInChildren<TextMesh>().text = string.Format("{0} {1}", SetChecker(objectiveProgress.ObjectiveTwoStatus), objectiveProgress.ObjectiveTwoText);
	}

	/// <summary>
	/// Incomplete maps to FailedSprite and Complete to OkSprite; any other status, such as
	/// NotApplicable, gives an empty prefix so only the text shows.
	/// </summary>
	private string SetChecker(ObjectiveProgress.Status status)
	{
		switch (status)
		{
			case ObjectiveProgress.Status.Incomplete:
				return FailedSprite;
			case ObjectiveProgress.Status.Complete:
				return OkSprite;
		}
		
		return string.Empty;
	}
	
	public void ColorBackgrounds(MapSettings settings)
	{
		var objectiveProgress = settings.Objective.ObjectiveProgress(settings);
		
		var sprites = objectiveOne.GetComponentsInChildren<UISprite>();
		SetColorBackground(sprites, objectiveProgress.ObjectiveOneStatus);
		
		// Passing true includes inactive sprites, since the second panel may have been hidden by
		// DisplayObjectiveLabels; the first panel's lookup does not.
		var spritesTwo = objectiveTwo.GetComponentsInChildren<UISprite>(true);
		SetColorBackground(spritesTwo, objectiveProgress.ObjectiveTwoStatus);
	}

	/// <summary>
	/// Needs at least three sprites in hierarchy order: gradient, background, then line. Any status
	/// other than Complete, including NotApplicable, gets the incomplete colours.
	/// </summary>
	private void SetColorBackground(UISprite[] sprites, ObjectiveProgress.Status status)
	{
		if(status == ObjectiveProgress.Status.Complete)
		{
			sprites[0].color = CompleteTintGradient; //gradient
			sprites[1].color = CompleteTintBG; //bg
			sprites[2].color = CompleteLine; //line
		}
		else
		{
       		sprites[0].color = UnCompleteTintGradient; //gradient
			sprites[1].color = UnCompleteTintBG; //bg
			sprites[2].color = UnCompleteLine; //line
		}
	}
}
