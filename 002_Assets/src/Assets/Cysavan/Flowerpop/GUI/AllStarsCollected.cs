/*
 * Plays the bonus-level unlock once the star counter reports full. A star is spawned at the
 * counter and flown along this object's Spline with a cubic ease-in while the game state is PAUSED
 * and the static IsUnlockingBonusLevel flag is set. The bonus button is then initialised from the
 * counter and runs its meteor effect. After a further 3 seconds the game resumes, a world popup
 * may open, and the WorldAction star flags are cleared. Start must run before the counter fills,
 * because the sequence is driven by the OnStarCounterFull event it subscribes to.
 */
using UnityEngine;
using System.Collections;

namespace Assets.Cysavan.Flowerpop.GUI
{
	internal class AllStarsCollected : SweetMonoBehaviour 
	{
		public static bool IsUnlockingBonusLevel = false;
		public StarCounter StarCounter;
		public LevelButtonLoader BonusLevelButton;
		public GameObject FlyingStar;
		
		public float FlyTime;
		public float StartDelay;
		public float EndDelay;
		
		public void Start()
		{
			StarCounter.OnStarCounterFull += OnStarCounterFull;
		}
		
		void Update()
		{
			// The "m" key also starts the sequence, and first hides the bonus button's first
			// child.
			if(Input.GetKeyDown ("m"))
			{
				BonusLevelButton.transform.GetChild(0).gameObject.SetActive(false);
				StartCoroutine(FlyingStarCoroutine());
			}
		}
		
		private void OnStarCounterFull()
		{
            StartCoroutine(FlyingStarCoroutine());
            var bonusButton = BonusLevelButton.LevelButton as BonusLevelButton;
            // The achievement id uses the absolute level index, so LevelIndex -2 gives
            // "AFullStarsWorld2".
            AchievementManager.AchievementProgress("AFullStarsWorld" + Mathf.Abs(bonusButton.LevelIndex), 100);
		}

		private IEnumerator FlyingStarCoroutine()
		{
			GameStateContainer.currentState = GameState.PAUSED;
            IsUnlockingBonusLevel = true;
            yield return new WaitForSeconds(0.5f);
            
			GameObject flyingStar = (GameObject) Instantiate(FlyingStar, StarCounter.transform.position, StarCounter.transform.rotation);
			StarCounter.transform.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.15f);
            AudioManager.Instance.PlaySound("Bonus Starfall Flying");
			yield return new WaitForSeconds(StartDelay);

			Spline spline = GetComponent<Spline>();
			float t = 0;
			while(t < FlyTime)
			{
				t += Time.deltaTime;
				float tPos = EaseIn(t, 0f, 1f, FlyTime);
				// The yield comes before the move, so each eased position is applied on the
				// following frame.
				yield return null;
				flyingStar.transform.position = spline.GetPositionOnSpline(tPos);
			}
			
			AudioManager.Instance.PlaySound("Bonus Starfall Impact");
			
			Destroy(flyingStar);

			yield return new WaitForSeconds(EndDelay);

			var levelButton = BonusLevelButton.LevelButton as BonusLevelButton;
			
			if(levelButton)
			{
			    levelButton.Init(StarCounter);
                levelButton.RunMeteorEffect();
			}
            yield return new WaitForSeconds(3f);
            IsUnlockingBonusLevel = false;
			GameStateContainer.currentState = GameState.RUNNING;

			// The popup opens only after a world's last level was just finished and the current
			// world has changed, and only once the can-spin popup has closed.
			if(WorldAction.DidJustFinishLastLevelOnAWorld && WorldAction.CurrentWorld != WorldContainer.GetCurrentWorld())
			{
				while (WorldAction.CanSpinPopupIsShowing) {
					yield return null;
				}
				
				FindObjectOfType<MainMenu>().worldPopup.Open(WorldContainer.GetCurrentWorld());
				WorldAction.DidJustFinishLastLevelOnAWorld = false;
			}
			WorldAction.IsCollectingStars = false;
			WorldAction.AllStarsAreCollected = false;
		}
		
		private float EaseIn(float t, float b, float c, float d)
		{
			t /= d;
			// Cubic ease-in of t/d: with FlyTime 2 and t 1 the result is 0.125, so the star starts
			// slowly and speeds up toward the end.
			return c * t * t * t + b;
		}
	}
}
