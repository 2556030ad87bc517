/*
 * Shows the coin count stored in UserPrefs and re-syncs it every frame. A countdown of 8 to 15
 * seconds periodically turns on a shine effect for two seconds. ToothBlingEffect zeroes the timer
 * so the shine fires on the next frame.
 */
using UnityEngine;
using System.Collections;

public class CoinsHolder : SweetMonoBehaviour {

		public TextMesh coinText;

    public GameObject shineFX;
    void Start()
    {
        coinText.text = UserPrefs.GetInt("Coins", 0).ToString();
        shineTimer = RandomNumber();
    }

    private float shineTimer;
    private int rnd;
    void Update()
    {
        // The timer counts down by frame time. Once it reaches zero, the shine is shown, its
        // hiding is scheduled, and a new interval is drawn.
        if (shineTimer > 0)
        {
            shineTimer -= Time.deltaTime;
        }
        else
        {
            NGUITools.SetActive(shineFX, true);
            StartCoroutine(Delay());
            shineTimer = RandomNumber();

        }

        // The text is reassigned only when the stored count differs from what is displayed.
        if (coinText.text != UserPrefs.GetInt("Coins", 0).ToString())
        {
            coinText.text = UserPrefs.GetInt("Coins", 0).ToString();
        }
       
    }

    private IEnumerator Delay()
    {
        yield return new WaitForSeconds(2);
        NGUITools.SetActive(shineFX, false);

    }

    public void ToothBlingEffect()
    {
        shineTimer = 0;
    }

    int RandomNumber()
    {
        // Integer Random.Range excludes its upper bound, so the interval is 8 to 15 whole seconds.
        return rnd = Random.Range(8, 16);
    }
}
