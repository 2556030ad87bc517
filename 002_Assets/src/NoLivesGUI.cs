/*
 * Runs the out-of-lives panel: Open picks a title from the current life count, or hides the panel
 * when lives are full. Update refreshes the life timer, the life count and, for Facebook users,
 * the ask-a-friend cooldown every frame. Purchase stacks two buy offers on History, and a
 * completed purchase closes both, animates the heart, then hides the panel if a callback was given
 * or lives are now full.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;
using System.Collections;
using System;

public class NoLivesGUI : SweetMonoBehaviour
{
    public TextMesh Title;
    public TextMesh LifeTimer;
    public TextMesh CountdownTimer;
    public ConfirmPopup confirmPopupA, confirmPopupB;
    public GameObject ConfirmPopupBuyLives;
    public GameObject fbBtn;
    public SendGiftPopup frendPopup;
    public GameObject friendBtn;
    public UISprite AskAFriendButtonSprite;

    public GameObject HeartIcon;
    public TextMesh NumberOfLives;
    private bool loadingScene;

    private Action onLifeBought;

    public bool wasOpen = false;

    public static NoLivesGUI CurrentNoLives;

    NavigateConfirmPopup navigatorA, navigatorB;
    /// <summary>
    /// The callback replaces any left from an earlier Open, so passing none clears it.
    /// </summary>
    public void Open(Action onLifeBoughtAction = null)
    {
        wasOpen = true;

        CurrentNoLives = this;

        ConfirmPopupBuyLives.SetActive(false);

        if (onLifeBoughtAction != null)
        {
            onLifeBought = onLifeBoughtAction;
        }
        else
        {
            onLifeBought = null;
        }

        // Zero lives and partial lives get different titles; at maxLives or more nothing is
        // needed, so the panel hides and skips the rest.
        if (LifeManager.Instance.Lives == 0)
        {
            Title.text = TextResource.GetString("nolives.title.nolives");
        }
        else if(LifeManager.Instance.Lives < LifeManager.Instance.maxLives)
        {
            Title.text = TextResource.GetString("nolives.title.needlives");
        }
        else
        {
           gameObject.SetActive(false);
           return;
        }

        NumberOfLives.text = GetNumberOfLivesText();

        gameObject.SetActive(true);

        if(LifeManager.Instance.HasLives)
        {
            loadingScene = true;
        }

        CheckWhichButton();

    }

    public void ClosePopup()
    {
        wasOpen = false;
        CurrentNoLives = null;

        if (Application.loadedLevelName == "game_scene")
        {
            loadingScene = true;
			FadeManager.FadeOut();
            Application.LoadLevelAsync("world");
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void Close()
    {
        History.Instance.PopHistory(null);
    }

    private void Update()
    {
        // Shows minutes and seconds with two digits each, so 125 seconds left reads "02:05"; hours
        // are not shown.
        LifeTimer.text = string.Format("{0:00}:{1:00}", LifeManager.Instance.TimeUntilNextLife.Minutes,LifeManager.Instance.TimeUntilNextLife.Seconds);

        CheckWhichButton();

        NumberOfLives.text = GetNumberOfLivesText();


        if (AdventureFrameworkGrandWizard.Instance.IsFacebook)
        {
            if (GiftManager.AskAFriendCooldown())
            {
                if (AskAFriendButtonSprite.spriteName != "Icon_AskAFriend")
                    AskAFriendButtonSprite.spriteName = "Icon_AskAFriend";

                NGUITools.SetActive(CountdownTimer.gameObject, false);
            }
            else
            {
                if (AskAFriendButtonSprite.spriteName != "Askafriend_Disabled")
                    AskAFriendButtonSprite.spriteName = "Askafriend_Disabled";

                NGUITools.SetActive(CountdownTimer.gameObject, true);

                var timeToHourGift = GiftManager.TimeUntilNextGiftTime;
                // Adds one to round the remaining time up: 2 h 10 min shows 3 hours, while 0 h 45
                // min falls to the minutes string with 46.
                CountdownTimer.text =
                    timeToHourGift.Hours > 0 ? TextResource.GetStringFormat("nolives.askAFriend.countdown.hours", timeToHourGift.Hours + 1) : TextResource.GetStringFormat("nolives.askAFriend.countdown.minutes", timeToHourGift.Minutes + 1);
            }

        }
    }

    /// <summary>
    /// Does nothing when lives are full. Otherwise pushes the single-life offer, then the
    /// full-refill offer, so B sits above A on History.
    /// </summary>
    private void Purchase()
    {
        if(!LifeManager.Instance.HasMaxLives)
        {
            navigatorA = new NavigateConfirmPopup(confirmPopupA, ProductFactory.GetShopItem(ProductID.Consumable_Lives), OnLifeBought, true, true);
            History.Instance.PushHistory(navigatorA);

            navigatorB = new NavigateConfirmPopup(confirmPopupB, ProductFactory.GetShopItem(ProductID.Consumable_FullLives), OnLifeBought, true, true);
            History.Instance.PushHistory(navigatorB);


            ConfirmPopupBuyLives.SetActive(true);
        }

    }

    public void CloseBothConfirms()
    {
        // Pops in reverse push order, B first, to unwind the stack top down.
        History.Instance.PopHistory(navigatorB);
        History.Instance.PopHistory(navigatorA);
        StartCoroutine(CloseConfirmObject());

    }

    IEnumerator CloseConfirmObject()
    {
        // Waits for popup B's closing animation before hiding the shared container, so it is not
        // cut off.
        while (confirmPopupB.closing)
        {
            yield return null;
        }

        ConfirmPopupBuyLives.SetActive(false);

    }

    private void OnLifeBought()
    {
        CloseBothConfirms();
        // The coroutine runs on the framework singleton because this panel may be deactivated, and
        // a deactivated object stops its own coroutines.
        AdventureFrameworkGrandWizard.Instance.StartCoroutine(OnLifeBoughtCoroutine());
    }


    private IEnumerator OnLifeBoughtCoroutine()
    {
        // Unity's overloaded null check catches a panel destroyed while the coroutine was pending,
        // for example after a scene change.
        if (gameObject == null) { yield break; }

        // Each tween step runs only while the panel is shown: first a 0.4 s swell of the heart,
        // then a 0.2 s squash, then a 0.8 s bounce back to unit scale.
        if (gameObject.activeSelf)
        {
            var ts = TweenScale.Begin(HeartIcon, 0.4f, new Vector3(1.4f, 1.5f, 1.4f));
            ts.method = UITweener.Method.EaseIn;                 

            yield return new WaitForSeconds(0.4f);
            if (gameObject == null) { yield break; }

            if (gameObject.activeSelf)
            {

                ts = TweenScale.Begin(HeartIcon, 0.2f, new Vector3(0.7f, 0.6f, 0.7f));
                ts.method = UITweener.Method.EaseInOut;

                yield return new WaitForSeconds(0.2f);
            }
        }
        
        NumberOfLives.text = GetNumberOfLivesText();
        Title.text = TextResource.GetString("nolives.title.needlives");

        if (gameObject.activeSelf)
        {
            var ts2 = TweenScale.Begin(HeartIcon, 0.8f, new Vector3(1f, 1f, 1f));
            ts2.method = UITweener.Method.BounceIn;

        }
        yield return new WaitForSeconds(1f);

        // With a callback from Open, the panel hides before handing control back to the caller.
        if (onLifeBought != null)
        {
            gameObject.SetActive(false);
            onLifeBought();
        }

        // Full lives leave nothing to buy, so the panel hides even without a callback.
        if(LifeManager.Instance.HasMaxLives)
        {
            gameObject.SetActive(false);
            yield break;
        }
    }

    private string GetNumberOfLivesText()
    {
        // Three lives give "x3".
        return "x" + LifeManager.Instance.Lives;
    }

    private void AskFriend()
    {
        // Opens the ask-a-friend popup only while the cooldown check passes, matching the enabled
        // sprite in Update.
        if(GiftManager.AskAFriendCooldown())
        {
            NGUITools.SetActive(frendPopup.gameObject, true);
            var navigator = new NavigateSendGiftPopup(frendPopup, GiftPopupType.AskAFriend);
            History.Instance.PushHistory(navigator);
        }
    }

    void Connect()
    {
        // Already connected to Facebook means there is nothing to connect.
        if(AdventureFrameworkGrandWizard.Instance.IsFacebook)
            return;
        
        FacebookWrapper.FacebookConnect();
    }

    /// <summary>
    /// Exactly one of the two buttons is active: friend requests for Facebook users, the connect
    /// button for everyone else.
    /// </summary>
    void CheckWhichButton()
    {
        if(AdventureFrameworkGrandWizard.Instance.IsFacebook)
        {
            NGUITools.SetActive(friendBtn, true);
            NGUITools.SetActive(fbBtn, false);
        }
        else
        {
            NGUITools.SetActive(friendBtn, false);
            NGUITools.SetActive(fbBtn, true);
        }
    }
}
