/*
 * Registers with TutorialManager on Awake and opens a dialogue the first time a peg of pegType is
 * hit. On level index 3 under level variant b, it also starts the flower pop masking.
 */
using UnityEngine;
using Assets.Cysavan.Extensions;

public class PegHitListener : SweetMonoBehaviour
{
	public PegType pegType;
	public TutorialInvokeTypes tutorial;
	private bool hasRun = false;
	public float YPosition = 0.5f;
	
	void Awake()
	{
		TutorialManager.Instance.SetPegHitListener(this);
	}
	
	public void Check(IPeg peg)
	{
		if (!hasRun && peg.GetPegType() == pegType)
		{
            // These casts require every peg of pegType to be a NormalPeg.
            if (((NormalPeg) peg).IsYellowPeg && LevelData.MainHUD.currentLevelIndex != 3)
                return;

			if (LevelData.MainHUD.currentLevelIndex != 3 && pegType == PegType.Nut && ((NormalPeg) peg).isRequired)
			{
				return;
			}
			
			GameStateContainer.currentState = GameState.RUNNING;
			Invoke("openTutorial", 0.15f);
			hasRun = true;
		}
	}
	
	private void openTutorial()
	{
		DialogueBox.ShowDialogue(tutorial, YPosition);
		if(LevelData.MainHUD.currentLevelIndex == 3 && LevelData.ABLevelVariant == "b")
			FlowerPopTutorial.Init();
	}
}
