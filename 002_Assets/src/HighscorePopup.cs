/*
 * Shows the six-row friends leaderboard for one level, plus a best-score box and a connect button
 * for players not logged in to Facebook. OpenLevel resets the view, creates the row boxes once,
 * and then either fills them from cached LevelHighscores or starts loadHighScores. loadHighScores
 * waits for a pending score upload, requests friends' stats, waits for cached scores and shows an
 * invite prompt if none are found. ShowLoadingIcon runs beside it, and the two coordinate through
 * finishedLoading, friendsStatsRequest and the loading icon's active state. Update watches for a
 * Facebook login and reopens the current level when one happens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Cysavan.AdventureFramework;
using Assets.Cysavan.Extensions;
using Facebook;
using UnityEngine;

public class HighscorePopup : SweetMonoBehaviour
{
    public GameObject fbButton;
    public GameObject loadingIcon;
    public GameObject ConnectText;
    public GameObject InviteText;
    
    public GameObject highscoreBoxPrefab;
    public GameObject highscoreBoxParent;
    public GameObject inviteAFriendIcon;
    
    public GameObject BestScoreHolder;
    public TextMesh ScoreText;

    public SendGiftPopup sendGiftPopup;

    /// <summary>
    /// Highlights indexed by row; when N rows are filled, the first N are shown.
    /// </summary>
    public GameObject[] GradientsHolder;
    /// <summary>
    /// Shared by loadHighScores and ShowLoadingIcon so both can wait on the same request.
    /// </summary>
    HTTP.Request friendsStatsRequest;

    /// <summary>
    /// Local positions of the six row boxes, 156 units apart; also used to place the invite icon at
    /// the first empty row.
    /// </summary>
    List<Vector3> frameCoords = new List<Vector3>()
    {
        new Vector3(-713f, 53f, -0.7f),
        new Vector3(-713f, -103f, -0.7f),
        new Vector3(-713f, -259f, -0.7f),
        new Vector3(-713f, -415f, -0.7f),
        new Vector3(-713f, -571f, -0.7f),
        new Vector3(-713f, -727f, -0.7f)
    };

    List<HighscoreListPosition> boxes = new List<HighscoreListPosition>();
    
    /// <summary>
    /// Level currently shown, kept so Update can reopen it after a login.
    /// </summary>
    private int levelIndex;
    /// <summary>
    /// False while loading and true once loadHighScores has decided what to show; ShowLoadingIcon
    /// only hides the icon once it is true.
    /// </summary>
    private bool finishedLoading;

    /// <summary>
    /// Seconds loadHighScores keeps waiting for cached scores after the friends request ends; each
    /// OpenLevel resets it to 1.5.
    /// </summary>
    private float loadingIconTimer = 1.5f;
    
    public void Awake()
    {
        // Logged-in players get no connect UI and no best-score box; for other players
        // BestScoreHolder is left as it is, and SetBestScore shows it later.
        if(FB.IsLoggedIn)
        {
            fbButton.SetActive(false);
            ConnectText.SetActive(false);
            BestScoreHolder.SetActive(false);
        }
        else
        {
            fbButton.SetActive(true);
            ConnectText.SetActive(true);
        }
        loadingIcon.SetActive(false);
        InviteText.SetActive(false);
    }

    void SetBestScore(int level)
    {
        ScoreText.text = LevelService.Highscore(level).ToString();
        BestScoreHolder.SetActive(true);
    }
    public void FacebookConnect()
    {
        FacebookWrapper.FacebookConnect();
    }

    /// <summary>
    /// On the first frame after a Facebook login with the connect button still visible, this hides
    /// the button and calls OpenLevel again, so the leaderboard loads without the player reopening
    /// it; the other checks only hide leftover connect UI.
    /// </summary>
    private void Update()
    {
        if (FB.IsLoggedIn)
        {
            if (fbButton.activeSelf)
            {
                fbButton.SetActive(false);
                OpenLevel(levelIndex);
            }
            if (ConnectText.activeSelf)
            {
                ConnectText.SetActive(false);
            }
            if (BestScoreHolder.activeSelf)
            {
                BestScoreHolder.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the invite prompt and gradients and deactivates every box, then returns early for
    /// logged-out players, so only the best score shows.
    /// </summary>
    public void OpenLevel(int index)
    {
        SetBestScore(index);
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(inviteAFriendIcon, false);
        NGUITools.SetActive(InviteText, false);
        foreach (var gradient in GradientsHolder)
        {
            gradient.SetActive(false);
        }
        
        levelIndex = index;
        loadingIconTimer = 1.5f;
        // Boxes are created on the first open and reused afterwards.
        if (boxes.Count == 0)
        {
            for (var f = 0; f < 6; f++)
            {
                var box = NGUITools.AddChild(highscoreBoxParent, highscoreBoxPrefab).GetComponent<HighscoreListPosition>();
                box.transform.localPosition = frameCoords[f]; 
                boxes.Add(box);
            }
        }
        foreach (var box in boxes)
        {
            box.Deactivate();
        }
        if(!FB.IsLoggedIn) return;
        if (Application.loadedLevelName == "world")
        {
            LevelService.ClearLevelScoreOnCompletedLevel(levelIndex);
        }
        LevelHighscores scores = LevelService.GetHighscoresByLevel(levelIndex);
        if(scores != null)
        {
            fillDataFromHighscores(scores);
        }
        else
        {
            // Without cached scores, loading only starts for an authenticated Facebook session;
            // otherwise the boxes stay empty.
            if(AdventureFrameworkGrandWizard.Instance.IsAuthenticated && AdventureFrameworkGrandWizard.Instance.IsFacebook)
            {
                StartCoroutine(loadHighScores(levelIndex));

            }
        }
    }
    IEnumerator loadHighScores(int level)
    {
        finishedLoading = false;
        StartCoroutine(ShowLoadingIcon(level));
        
        // scores / stats are not uploaded immediately, we need to check every frame until we are allowed to query the new highscores
        float uploadTime = 2f; // currently it takes a smidge too long to upload, so don't wait too long ;)
        Debug.Log("load highscores IsUploadingLevelScore " + LevelService.IsUploadingLevelScore);

        // Waits at most 2 seconds of frame time for an upload in progress, then clears the flag
        // itself so later loads do not wait.
        while (LevelService.IsUploadingLevelScore && uploadTime > 0) // if it hangs on something make sure to app doesn't hang
        {
            
            uploadTime -= Time.deltaTime;
            yield return null;
        }
        LevelService.IsUploadingLevelScore = false;
        
        friendsStatsRequest = FacebookWrapper.LoadFriendsLevelStats(levelIndex);
        // A null request skips this wait.
        while(friendsStatsRequest != null && friendsStatsRequest.isDone == false)
        {
            yield return null;
        }
        
        LevelHighscores scores = LevelService.GetHighscoresByLevel(level);

        // scores is not read inside this loop, so when it is null the loop runs until
        // loadingIconTimer reaches zero, about 1.5 seconds, and the scores are then read once
        // more.
        while (scores == null && loadingIconTimer > 0)
        {
            loadingIconTimer -= Time.deltaTime;
            yield return null;
        }
        scores = LevelService.GetHighscoresByLevel(level);
        // With still no scores, the invite icon is centered and it and its text bounce-scale in
        // from zero over one second; the loading icon is hidden directly. The activeSelf check
        // stops the tween from replaying.
        if (scores == null && !inviteAFriendIcon.activeSelf)
        {
            NGUITools.SetActive(inviteAFriendIcon, true);
            NGUITools.SetActive(InviteText, true);
            inviteAFriendIcon.transform.localPosition = new Vector3(0f,0,-50f);
                    
            var inviteIconParent = gameObject.FindChildByName("Icon_Invite_Friend_Parent");
            inviteIconParent.transform.localScale = Vector3.zero;
            var parentTS = TweenScale.Begin(inviteIconParent, 1.0f, new Vector3(1f, 1f, 1f));
            parentTS.method = UITweener.Method.BounceIn;
                    
            InviteText.transform.localScale = Vector3.zero;
            var textTS = TweenScale.Begin(InviteText, 1.0f, new Vector3(1f, 1f, 1f));
            textTS.method = UITweener.Method.BounceIn;
            NGUITools.SetActive(loadingIcon, false);
        }
        
        finishedLoading = true;
        // Rows are filled only after ShowLoadingIcon hides the spinner, which can take up to its
        // 0.7-second minimum.
        while (loadingIcon.activeSelf)
        {
            yield return null;
        }
        if(scores !=null) { fillDataFromHighscores(scores); }
    }
    /// <summary>
    /// The icon appears only if loading takes longer than 0.4 seconds, and it stays up for at least
    /// 0.7 seconds. If loading has still not finished by then, it stays up until loading finishes.
    /// </summary>
    IEnumerator ShowLoadingIcon(int level)
    {
        yield return new WaitForSeconds(0.4f);
        if (finishedLoading)
        {
            loadingIcon.SetActive(false);
            yield break;
        }
        float loadIconStartTime = Time.time;
        loadingIcon.SetActive(true);
        while (Time.time < loadIconStartTime + 0.7f)
        {
            yield return null;
        }
        
        // Also waits on the shared friends request, though finishedLoading is only set after that
        // request is done.
        while(friendsStatsRequest != null && friendsStatsRequest.isDone == false)
        {
            yield return null;
        }
        
        while(!finishedLoading)
        {
            yield return null;
        }
        loadingIcon.SetActive(false);
    }
    /// <summary>
    /// Fills boxes in order with rank i+1, stopping at six boxes or at the end of the scores; with
    /// 3 scores, ranks 1 to 3 fill and gradients 0 to 2 turn on.
    /// </summary>
    void fillDataFromHighscores(LevelHighscores nativeScores)
    {
        if(nativeScores == null) return; // currently, when using 2 login methods and have not played a level with a second account, highscores will be null
        if(!AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            return;
        }
        
        for(int i = 0; i < boxes.Count && i < nativeScores.Scores.Length ; i++)
        {
            boxes[i].Setup(i+1, nativeScores.Scores[i]);
            if (i < GradientsHolder.Length)
            {
                GradientsHolder[i].SetActive(true);
            }
        }
        
        // With fewer scores than boxes, the invite icon moves to the first empty row; for 3 scores
        // it sits at y = -415 + 335 = -80.
        if(nativeScores.Scores.Length < boxes.Count)
        {
            inviteAFriendIcon.transform.localPosition = new Vector3(0f, frameCoords[nativeScores.Scores.Length].y + 335f, -50f);
            NGUITools.SetActive(inviteAFriendIcon, true);
        }
    }
    /// <summary>
    /// Disabling the popup stops both loading coroutines and hides the icon, so the next open
    /// starts fresh.
    /// </summary>
    void OnDisable()
    {
        loadingIcon.SetActive(false);
        StopAllCoroutines();
    }

    /// <summary>
    /// Pushes a navigation entry that opens the gift popup in invite mode.
    /// </summary>
    private void InviteFriend()
    {
        var navigateSendGiftPopup = new NavigateSendGiftPopup(sendGiftPopup, GiftPopupType.InviteAFriend);
        History.Instance.PushHistory(navigateSendGiftPopup);
    }

}
