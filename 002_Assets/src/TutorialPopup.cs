using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/*TutorialPopup: shows a tutorial as bubbles and avatars*/
public class TutorialPopup : SweetMonoBehaviour {

    private static TutorialPopup runningTutorial;

    public float avatarScale = 10f;
    public float bubbleSpeed = 0.3f;
    public bool scaleBasedOnParent;
    public bool testMode;
    public bool bubbleAlwaysInverted;
    public bool dontPoof;
    public TutorialInvokeTypes tutorialType;
    public bool useEmbeddedAvatar;
    public GameObject avatar;

    private GameObject bubble;
    private UIAnchor bubbleAnchor;

    private BubbleText bubbleText;
		
    private Vector3 currentSize;
    private TutorialParser parser;

    private RuntimeAnimatorController animator;
    public AnimationCurve lerpCurve;
		
    public GameObject avatarSystem;
    private bool isAvatar;
    public GameObject owl;
		
    public bool dontDestroy;
    [HideInInspector]
    public bool oneShot;
    public bool instantBubble;
		
    private Vector3 currentPosition; // For dynamic positioning


    private void Start()
    {
        if (testMode)
        {
            this.Init();
        }
    }

    private void Update()
    {
        if (oneShot && runningTutorial == this)
        {
            if (Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.Escape))
            {
                oneShot = false;
                this.StopAllCoroutines();
                runningTutorial = null;
                bubbleText.text.text = "";
                StartCoroutine(this.HideBubble());
                GameStateContainer.currentState = GameState.RUNNING;
            }
        }

        if (bubbleAnchor == null || Camera.main == null || Application.loadedLevelName == "game_scene")
        {
            return;
        }

        // Basically, don't bother updating if the currently approved tutorial popup isn't this one.
        if (runningTutorial == null || runningTutorial != this)
        {
            return;
        }

        Vector3 viewportPosition = Camera.main.WorldToViewportPoint(currentPosition);
        if (Mathf.Abs(viewportPosition.x - bubbleAnchor.relativeOffset.x) > 0.03 ||
                Mathf.Abs(viewportPosition.y - bubbleAnchor.relativeOffset.y) > 0.03)
        {
            bubbleAnchor.relativeOffset = Vector2.Lerp(bubbleAnchor.relativeOffset, viewportPosition, Time.deltaTime * 10f);
        }
    }

    public void RunCustomText(TutorialParser custom, bool destroyAfterDone = false)
    {
        this.dontDestroy = !destroyAfterDone;
        this.parser = custom;
        this.bubbleText = TutorialManager.GetBubbleText();
        this.bubble = TutorialManager.GetBubble();
        this.bubbleAnchor = TutorialManager.GetAnchor();

        StartCoroutine(this.RunTutorial());
    }

    public void Init()
    {
        this.parser = new TutorialParser(tutorialType.ToString());
        this.RunCustomText(parser);
    }
		
    private IEnumerator RunTutorial()
    {
        yield return null;

        while (GameStateContainer.currentState == GameState.TUTORIAL_RUNNING ||
				GameStateContainer.currentState == GameState.TUTORIAL_RUNNING_SWIPE ||
				GameStateContainer.currentState == GameState.PAUSED ||
				(runningTutorial != null && runningTutorial != this))
        {
            yield return null;
        }
        runningTutorial = this;
			
        if (!oneShot)
        {
            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
        }

        while (!parser.IsFinished())
        {
            TutorialAction ta = this.parser.GetNext();
            yield return StartCoroutine(this.SwitchTutorialAction(ta));
        }

        yield return StartCoroutine(this.HideBubble());
        yield return StartCoroutine(this.DestroyAvatar());

        GameStateContainer.currentState = GameState.RUNNING;
        runningTutorial = null;

        if (tutorialType == TutorialInvokeTypes.First_time_complete_level_eight)
        {
            // Need to get to the next level
            Application.LoadLevelAsync("locker_room");
        }
			
        if (!dontDestroy) {
            Destroy(gameObject);
        }
    }

    private IEnumerator SwitchTutorialAction(TutorialAction ta)
    {
        switch (ta.Type)
        {
            case TutorialActionType.TEXT:
                yield return StartCoroutine(this.SetBubbleText(Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString(ta.Data)));
                yield return null;
                break;
					
            case TutorialActionType.FormattedText:
                yield return StartCoroutine(this.SetBubbleText(ta.Data));
                yield return null;
                break;

            case TutorialActionType.DELAY:
                yield return StartCoroutine(this.Delay(float.Parse(ta.Data) / 1000));
                break;

            case TutorialActionType.TAP:
                yield return StartCoroutine(this.YieldForTaps(int.Parse(ta.Data)));
                break;

            case TutorialActionType.SWIPE:
                yield return StartCoroutine(this.YieldForSwipe(int.Parse(ta.Data)));
                break;

            case TutorialActionType.TARGET:
                yield return StartCoroutine(this.YieldForTargetObject(ta.Data));
                break;

            case TutorialActionType.AVATAR:
                yield return StartCoroutine(this.SetAvatar(ta.Data));
                break;

            case TutorialActionType.CHATBOX:
                yield return StartCoroutine(this.NewBubble(ta.Data));
                break;

            case TutorialActionType.ANIMATION:
                yield return StartCoroutine(this.SetAnimation(ta.Data));
                break;

            case TutorialActionType.HIGHLIGHT:
                yield return StartCoroutine(this.Highlight(ta.Data));
                break;
				
            case TutorialActionType.PAUSE:
                yield return StartCoroutine(this.Pause(ta.Data));
                break;

            case TutorialActionType.RUNVISUAL:
                yield return StartCoroutine(this.RunVisual(ta.Data));
                break;
			
            case TutorialActionType.ENDVISUAL:
                yield return StartCoroutine(this.EndVisual(ta.Data));
                break;


            case TutorialActionType.PC:
#if UNITY_STANDALONE
					yield return StartCoroutine(this.SetBubbleText(Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString(ta.Data)));
#endif
                break;

            case TutorialActionType.DEVICE:
#if UNITY_ANDROID || UNITY_IOS
					yield return StartCoroutine(this.SetBubbleText(Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString(ta.Data)));
#endif
                break;
        }


    }

    private IEnumerator PlaceBubble(Vector3 position)
    {
        yield return StartCoroutine(this.HideBubble());
        yield return StartCoroutine(this.ShowBubble(position));
    }

    private IEnumerator ShowBubble(Vector3 position)
    {
        Camera cam = Camera.main;
        Transform p = this.transform.parent;
        while (p != null)
        {
            if (p.camera != null)
            {
                cam = p.camera;
                break;
            }
            else
            {
                p = p.parent;
            }
        }

        Vector3 viewPortPos = cam.WorldToViewportPoint(position);

        Vector3 toScale = this.currentSize;
        if (this.CheckScreenYAxis(viewPortPos.y))
        {
            toScale.y = -toScale.y;
            viewPortPos.y -= 0.2f;
            position = Camera.main.ViewportToWorldPoint(viewPortPos);
        }
        if (this.bubbleAlwaysInverted || this.CheckScreenXAxis(viewPortPos.x))
        {
            toScale.x = -toScale.x;
        }

        bubbleAnchor.relativeOffset.x = viewPortPos.x;
        bubbleAnchor.relativeOffset.y = viewPortPos.y;
        currentPosition = position;

        // Lerp bubble
        toScale *= (1.0f / lerpCurve[lerpCurve.length - 1].value);
			
        if (this.instantBubble == false)
        {
            float t = 0;
            while (t < 1f)
            {
                this.bubble.transform.localScale = Vector3.Lerp(Vector3.zero, toScale, lerpCurve.Evaluate(t));
                t += Time.deltaTime / this.bubbleSpeed;
                yield return null;
            }
        }
        else
        {
            this.bubble.transform.localScale = toScale;
        }
			
        bubbleText.UpdatePosition();
			
        this.bubbleText.Show();
    }

    private IEnumerator HideBubble()
    {
        if (this.bubble.transform.localScale != Vector3.zero)
        {
            bubbleText.Hide();
            float t = 0;
            while (t < 1f)
            {
                this.bubble.transform.localScale = Vector3.Lerp(bubble.transform.localScale, Vector3.zero, t);
                t += Time.deltaTime / this.bubbleSpeed;
                yield return null;
            }
        }

    }

    private bool CheckScreenXAxis(float xPosition)
    {
        if ((xPosition + this.currentSize.x * 0.03) > 1)
        {
            return true;
        }
        return false;
    }

    private bool CheckScreenYAxis(float yPosition)
    {
        if ((yPosition + this.currentSize.y * 0.04) > 1)
        {
            return true;
        }
        return false;
    }

    private IEnumerator SetBubbleText(string text)
    {
        yield return null;
        if (this.bubble.transform.localScale == Vector3.zero)
        {
            yield return StartCoroutine(this.NewBubble(this.currentSize));
        }

        yield return StartCoroutine(this.bubbleText.SetText(text, 0.1f, this));
    }

    private IEnumerator Delay(float seconds)
    {
        float t = 0;
        while (t < 1f)
        {
            if (Input.GetButtonUp("Fire1"))
            {
                break;
            }
            t += Time.deltaTime / seconds;
            yield return null;
        }
    }

    private IEnumerator YieldForTaps(int taps)
    {
        int tapCount = 0;
        while (true)
        {
            if (Input.GetButtonDown("Fire1"))
            {
                tapCount++;
            }
            if (tapCount >= taps)
            {
                break;
            }
            yield return null;
        }
    }

    private IEnumerator YieldForTargetObject(string targetName)
    {

        LevelData levelData = GameObject.Find("Map").GetComponent<LevelData>();
        if (levelData)
        {
            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
            Transform cannon = levelData.mainCannon.transform;
            bool pointingAtTarget = false;
            while (!pointingAtTarget)
            {
                yield return null;
                RaycastHit hitInfo = new RaycastHit();
                if (Physics.Raycast(cannon.position, -cannon.up, out hitInfo, 300f))
                {
                    if (hitInfo.collider.name.Replace("(Clone)", string.Empty) == targetName)
                    {
                        pointingAtTarget = true;
                        break;
                    }
                    foreach (Transform child in hitInfo.collider.transform)
                    {
                        if (child.name.Replace("(Clone)", string.Empty) == targetName)
                        {
                            pointingAtTarget = true;
                            break;
                        }
                    }
                }
            }

            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
        }
    }

    private IEnumerator YieldForSwipe(int length)
    {
        Camera cam = Camera.main;
        Vector3 startPos = Vector3.zero;
        Vector3 curPos = Vector3.zero;

        while (cam != null)
        {
            yield return null;
            if (Input.GetButtonDown("Fire1"))
            {
                startPos = Input.mousePosition;
            }
            if (Input.GetButton("Fire1"))
            {
                curPos = Input.mousePosition;
                float curLength = curPos.x - startPos.x;

                if ((length < 0 && curLength < length)
						|| (length > 0 && curLength > length))
                {
                    break;
                }
            }
        }
    }

    private IEnumerator DestroyAvatar()
    {
        if (this.avatar != null && this.useEmbeddedAvatar == false)
        {
            if (this.avatar.name != "null-avatar" && this.dontPoof == false)
            {
                CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("BOOMExplosion"), avatar.transform.position, Quaternion.identity, true);
            }

            Destroy(this.avatar);
            yield return new WaitForSeconds(0.1f);
        }
    }

    private IEnumerator SetAvatar(string avatarName)
    {
        yield return new WaitForSeconds(0.1f);
        yield return StartCoroutine(this.HideBubble());
        // If the avatar is set, get rid of it in order to prevent 
        // bullshit particle system messages
        yield return StartCoroutine(this.DestroyAvatar());
        if (avatarName == "me")
        {
            this.avatar = Object.Instantiate(this.avatarSystem) as GameObject;
            var a = avatar.GetComponent<Avatar>();
            a.allowSpin = false;
            a.SetupAnimators();
            this.isAvatar = true;
        }
        else if (avatarName == "owl")
        {
            this.avatar = Object.Instantiate(this.owl) as GameObject;
            this.isAvatar = false;
        }
        else
        {
            if (this.useEmbeddedAvatar && this.avatar != null)
            {
                Avatar a = avatar.GetComponent<Avatar>();
                if (a != null)
                {
                    a.allowSpin = false;
                    this.isAvatar = true;
                }
                else
                {
                    this.isAvatar = false;
                }

                yield break;
            }
            else
            {
                // Eliminate null reference exceptions
                this.avatar = new GameObject("null-avatar");
                this.isAvatar = false;
                this.avatar.transform.position = this.transform.position;
                this.avatar.transform.rotation = this.transform.rotation;
                this.avatar.transform.localScale = Vector3.one;

                yield break;
            }
        }

        this.avatar.transform.rotation = this.transform.rotation;
        yield return null;
        this.avatar.transform.position = this.transform.position;
        this.avatar.transform.localScale = Vector3.zero;

        float m = 1.0f / lerpCurve[lerpCurve.length - 1].value;
        if (this.scaleBasedOnParent)
        {
            this.avatar.transform.parent = this.transform;
        }
			
        Vector3 lerpScale = new Vector3(avatarScale * m, avatarScale * m, avatarScale * m);
        float t = 0;
        while (t < 1f)
        {
            this.avatar.transform.localScale = Vector3.Lerp(Vector3.zero, lerpScale, lerpCurve.Evaluate(t));
            t+=Time.deltaTime/this.bubbleSpeed;
            yield return null;
        }

        if (this.scaleBasedOnParent == false)
        {
            this.avatar.transform.parent = this.transform;
        }
    }

    private IEnumerator SetAnimation(string animationName)
    {
        if (this.isAvatar)
        {
            this.avatar.GetComponent<Avatar>().SetAnimation(animationName, false, true);
        }
        else
        {
            if (!useEmbeddedAvatar)
            {
                this.avatar.transform.position = this.transform.position;
            }
            Animator anim = this.avatar.GetComponent<Animator>();
            anim.SetTrigger(animationName);
        }
        yield return null;
    }

    private IEnumerator NewBubble(string bubbleSize)
    {
        switch (bubbleSize)
        {
            case "small":
                this.currentSize = TutorialManager.smallSize;
                break;
            case "medium":
                this.currentSize = TutorialManager.mediumSize;
                break;
            case "large":
                this.currentSize = TutorialManager.largeSize;
                break;
        }
        yield return StartCoroutine(this.NewBubble(this.currentSize));
    }

    private IEnumerator NewBubble(Vector3 bubblesize)
    {
        yield return StartCoroutine(this.HideBubble());
        Vector3 bubblePos = this.avatar.transform.position;
        if (useEmbeddedAvatar)
        {
            bubblePos = this.transform.position;
        }
        if (avatar.name != "null-avatar" && !useEmbeddedAvatar)
        {

            if (this.isAvatar)
            {
                float previousY = bubblePos.y;
                Bounds avatarBounds = this.avatar.GetComponent<Avatar>().currentTexture.GetComponentInChildren<SkinnedMeshRenderer>().bounds;

                Vector3 extents = avatarBounds.extents;
                bubblePos.y = previousY + extents.y * 2;
            }
            else
            {
                float previousY = bubblePos.y;
                Bounds avatarBounds = this.avatar.GetComponentInChildren<SkinnedMeshRenderer>().bounds;
                Vector3 extents = avatarBounds.extents;
                bubblePos.y = previousY + extents.y * 2;
            }
        }
        yield return StartCoroutine(ShowBubble(bubblePos));
    }

    private IEnumerator RunVisual(string name)
    {
        VisualTutorialAid[] vtas = GameObject.FindObjectsOfType<VisualTutorialAid>();
        foreach (VisualTutorialAid vta in vtas)
        {
            if (vta.Name == name)
            {
                vta.Init();
            }
        }

        yield return null;
    }
    private IEnumerator EndVisual(string name)
    {
        VisualTutorialAid[] vtas = GameObject.FindObjectsOfType<VisualTutorialAid>();
        foreach (VisualTutorialAid vta in vtas)
        {
            if (vta.Name == name)
            {
                vta.End();
            }
        }

        yield return null;
    }

    private IEnumerator Highlight(string name)
    {
        GameObject[] objects = (GameObject[])GameObject.FindObjectsOfType(typeof(GameObject));
        yield return null;
        foreach (GameObject go in objects)
        {
            if (go == null)
            {
                continue;
            }

            string goName = go.name.Replace("(Clone)", string.Empty);
            if (goName == name)
            {
                GameObject highlight = Instantiate(GameLibrary.GetObject("TutorialHighlight"), go.transform.position, Quaternion.identity) as GameObject;
                highlight.transform.parent = go.transform;
            }
        }
    }

    public IEnumerator YieldForMoreText(string t)
    {
        TutorialAction ta = parser.GetNextDontAdvance();
        yield return StartCoroutine(this.SwitchTutorialAction(ta));

        yield return StartCoroutine(this.SetBubbleText(t));
    }

    private IEnumerator Pause(string pause)
    {
        switch (pause)
        {
            case "yes":
                GameStateContainer.currentState = GameState.PAUSED;
                break;
            case "no":
                GameStateContainer.currentState = GameState.TUTORIAL_RUNNING;
                break;
        }

        yield return null;
    }

    private void OnDisable()
    {
        if (dontDestroy)
        {
            return;
        }
        if (this.bubble != null)
        {
            this.bubble.transform.localScale = Vector3.zero;
            this.bubbleText.transform.localScale = Vector3.zero;
        }
        if (this.gameObject != null) {
            Destroy(this.gameObject);
        }
    }


    private void OnLevelWasLoaded()
    {
        this.StopAllCoroutines();
        runningTutorial = null;
    }
}
