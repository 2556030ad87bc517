/*
 * Runs a dressing-room carousel for an avatar's body and head outfits, with a left, a hidden
 * centre and a right preview object for each part. A swipe or a tap slides a row one step, loads
 * the next outfit off-screen and dresses the real avatar with the new centre item. OpenWardrobe
 * loads the shaders and avatar data, then Initiate builds the outfit lists and previews.
 * switchBody and switchHead move an index, animate through changeClothes or changeHeads, call
 * SetAvatar and end in SetUnOwned, which greys out unowned outfits and shows lock, price or
 * availability frames. The index fields, the switching flags and the two coin-holder flags are
 * shared by all these coroutines, by the purchase callback UpdateBoughtOutfit and by IClose, which
 * reverts an unowned choice, saves it and tears the previews down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.i18n;

public class Wardrobe : SweetMonoBehaviour
{
    // Variables used for greyscale shaders
    private Shader outlineGreyscaleShader;
    private Shader transparentGreyscaleShader;

    /// <summary>
    /// GetClickZone maps a short tap to one of these regions, and None means the tap starts no
    /// switch.
    /// </summary>
    private enum ClickZone
    {
        None, RightBody, LeftBody, RightHead, LeftHead
    }

    /// <summary>
    /// Each Buy method clears the other flag and sets its own, so UpdateBoughtOutfit knows which
    /// part the confirmed purchase was for.
    /// </summary>
    public bool boughtBody { get; set; }
    public bool boughtHead { get; set; }

    public Camera lockerRoomCamera;
    public GameObject fade;
    private Material fadeMaterial;
    private Color fadeColor;

    public AnimationCurve swipeCurve;
    public AnimationCurve wobbleCurve;

    public Avatar avatarSystem;
    public Avatar MainAvatar;
    public Avatar MachineAvatar;

    public GameObject QuestionmarkBodyIcon;
    public GameObject QuestionMarkHead;

    public GameObject changeClothesParticles;
    public GameObject particlePosition;

    public ConfirmPopup ConfirmPopup;

    public Color highlightColor = Color.white;

    public GameObject CoinHolder;
    /// <summary>
    /// Pointer position at press time, in Unity screen pixels with the origin at bottom-left;
    /// Update compares it with the release position to tell swipes from taps.
    /// </summary>
    private Vector3 startPosition;

    public Transform outOfBoundsRight;
    public Transform rightBodyPosition;
    public Transform leftBodyPosition;
    public Transform outOfBoundsLeft;
    public Transform leftHeadPosition;
    public Transform rightHeadPosition;

    /// <summary>
    /// Previews of the previous, current and next outfit. The centre ones stay inactive except
    /// while sliding aside, because the real avatar in avatarSystem shows the current outfit.
    /// </summary>
    private GameObject lBody, mBody, rBody;
    private GameObject lHead, mHead, rHead;

    public GameObject[] HeadLocks;
    public GameObject[] BodyLocks;
    public GameObject[] TextFrameHead;
    public GameObject[] TextFrameBody;

    /// <summary>
    /// Carousel order of outfit ids, built in Initiate. bodyIndex and headIndex are positions in
    /// these lists, not outfit ids, so bodies[bodyIndex] is the id passed to SetAvatar and used to
    /// index the name tables.
    /// </summary>
    private List<int> bodies, heads;
    private int bodyIndex, headIndex;

    /// <summary>
    /// One coin holder serves both parts. Each flag records that its part currently needs the
    /// holder, and the holder is only hidden when the other part's flag is clear.
    /// </summary>
    private bool showCoinsHolderBody = false;
    private bool showCoinsHolderHead = false;

    /// <summary>
    /// Per-world prize outfit ids. SetUnOwned scans the first N entries, N being the current world
    /// number, to pick the availability text for a locked outfit.
    /// </summary>
    private int[] avatarOutfitsHead;
    private int[] avatarOutfitsBody;

    /// <summary>
    /// Each flag lets only one switch per part run at a time and pauses Wobble for that part, so
    /// the two don't fight over the same transforms.
    /// </summary>
    private bool isSwitchingHead;
    private bool isSwitchingBody;

    /// <summary>
    /// Selection when the wardrobe opened, taken after Initiate may have reset it to 0; IClose
    /// falls back to these and reports metrics only for parts that differ from them.
    /// </summary>
    private int startHead;
    private int startBody;

    public bool isClosing { get; set; }

    public void Start()
    {
        avatarOutfitsHead = RNGPrizeHelper.GetHeadByWorld();
        avatarOutfitsBody = RNGPrizeHelper.GetDressByWorld();
    }

    public void Update()
    {
        // While the game is not running, the press point keeps following the pointer, so a press
        // made in another state can't be read as a swipe once play resumes.
        if (GameStateContainer.currentState != GameState.RUNNING)
        {
            startPosition = Input.mousePosition;
            return;
        }

        if (Input.GetButtonDown("Fire1"))
        {
            startPosition = Input.mousePosition;
        }

        if (Input.GetButtonUp("Fire1"))
        {
            // Only horizontal travel counts. Example: press at x 300 and release at x 560 gives
            // 260, over the 200 pixel threshold, so it is a swipe right; a 150 pixel drag falls
            // through to the tap check.
            float swipeDistance = (Input.mousePosition - startPosition).x;

            if (Mathf.Abs(swipeDistance) > 200f)
            {
                // Swipe right
                if (swipeDistance > 0)
                {
                    // Unity's mouse y grows upward, so a press in the lower half switches the body
                    // and one in the upper half switches the head. A right swipe steps back (-1)
                    // and a left swipe steps forward (1), which slides the row in the finger's
                    // direction.
                    if (startPosition.y < Screen.height / 2)
                        this.StartCoroutine(switchBody(-1));
                    else
                        this.StartCoroutine(switchHead(-1));

                    // The sound plays on every swipe, even when the switch coroutine exits at once
                    // because that part is still switching.
                    AudioManager.Instance.PlaySound("Change Dressing");
                }
                // Swipe left
                else
                {
                        if (startPosition.y < Screen.height / 2)
                            this.StartCoroutine(switchBody(1));
                        else
                            this.StartCoroutine(switchHead(1));
                    AudioManager.Instance.PlaySound("Change Dressing");
                }
                startPosition = Input.mousePosition;
            }
            else
            {
                // Drags of 200 pixels or less are treated as taps on the side previews.
                CheckClickZones();
            }
        }

        // Dividing by 1.4 slows the motion, so one full back-and-forth of PingPong over 1.0 takes
        // 2.8 seconds.
        float time = Time.time / 1.4f;

        //Wobble
        float lerp1 = wobbleCurve.Evaluate(Mathf.PingPong(time, 1.0f));
        // The second phase runs 5% slower and starts 0.35 behind, so rotation and bob drift out of
        // step; the left and right sides get the two phases swapped so they don't move in unison.
        float lerp2 = wobbleCurve.Evaluate(Mathf.PingPong(time * 0.95f - 0.35f, 1.0f));
        // With a curve spanning 0 to 1, maxRot 6 gives a swing of ±3 degrees around the slot's y
        // angle and maxHeight 0.01 a bob of ±0.005 units.
        float maxRot = 6f, maxHeight = 0.01f;

        if (isSwitchingBody == false)
        {
            Wobble(lBody, leftBodyPosition, lerp1, lerp2, maxRot, maxHeight);
            Wobble(rBody, rightBodyPosition, lerp2, lerp1, maxRot, maxHeight);
        }

        if (isSwitchingHead == false)
        {
            // Heads use their own phase offsets so they don't move in step with the bodies.
            lerp1 = wobbleCurve.Evaluate(Mathf.PingPong(time - 0.1f, 1.0f));
            lerp2 = wobbleCurve.Evaluate(Mathf.PingPong(time * 0.95f - 0.5f, 1.0f));
            Wobble(rHead, rightHeadPosition, lerp1, lerp2, maxRot, maxHeight);
            Wobble(lHead, leftHeadPosition, lerp2, lerp1, maxRot, maxHeight);
        }
    }

    private void CheckClickZones()
    {
        // A tap on a side preview brings it to the centre: the right one steps forward (1) and the
        // left one back (-1), the same as a swipe toward the centre.
        switch (GetClickZone())
        {
            case ClickZone.RightBody:
                    this.StartCoroutine(switchBody(1));
                break;
            case ClickZone.LeftBody:
                    this.StartCoroutine(switchBody(-1));
                break;
            case ClickZone.RightHead:
                    this.StartCoroutine(switchHead(1));
                break;
            case ClickZone.LeftHead:
                    this.StartCoroutine(switchHead(-1));
                break;
        }
    }

    /// <summary>
    /// Picks a zone only when both press and release fall inside it, so a drag from one preview to
    /// another selects nothing.
    /// </summary>
    private ClickZone GetClickZone()
    {
        // Convert from unity to regular screen point
        Vector2 tapPoint = new Vector2(startPosition.x, Screen.height - startPosition.y);
        Vector2 releasePoint = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        // Create zones
        Rect upRight = MakeRect(0.2f, 0.00f, 0.3f, 0.35f);
        Rect upLeft = MakeRect(-0.47f, 0.00f, 0.3f, 0.35f);
        Rect downRight = MakeRect(0.2f, -0.27f, 0.3f, 0.23f);
        Rect downLeft = MakeRect(-0.47f, -0.27f, 0.3f, 0.23f);

        // return ClickZone depending on zone
        if (upRight.Contains(releasePoint) && upRight.Contains(tapPoint))
            return ClickZone.RightBody;
        if (upLeft.Contains(releasePoint) && upLeft.Contains(tapPoint))
            return ClickZone.LeftBody;
        if (downRight.Contains(releasePoint) && downRight.Contains(tapPoint))
            return ClickZone.RightHead;
        if (downLeft.Contains(releasePoint) && downLeft.Contains(tapPoint))
            return ClickZone.LeftHead;

        return ClickZone.None;
    }

    //Creates a Rect object that lies a certain percentage to the right or left of the center of the screen, and somewhere either above or below it.
    //Also percentage of the height of the screen.
    private Rect MakeRect(float plusRight, float plusTop, float widthPercent, float heightPercent)
    {
        // Offsets and sizes are fractions of screen height, so the zones keep their size and
        // spacing around the centre on any aspect ratio; only the centre point follows the width.
        return new Rect(Screen.width / 2f + Screen.height * plusRight, Screen.height / 2f + Screen.height * plusTop, Screen.height * widthPercent, Screen.height * heightPercent);
    }

    /// <summary>
    /// Eases go toward a target that swings around the slot's pose. The factor deltaTime*10 covers
    /// about a sixth of the remaining gap per frame at 60 fps, which keeps changes smooth and also
    /// settles a piece into its slot after a slide.
    /// </summary>
    private void Wobble(GameObject go, Transform target, float lerp1, float lerp2, float rotAmount, float heightAmount)
    {
        float rot = target.localEulerAngles.y - rotAmount / 2 + rotAmount * lerp1;
        // Question-mark placeholders keep their own rotation and only bob.
        if (!go.name.Contains(QuestionmarkBodyIcon.name) && !go.name.Contains(QuestionMarkHead.name))
            go.transform.localEulerAngles = Vector3.Lerp(go.transform.localEulerAngles, new Vector3(target.localEulerAngles.x, rot, target.localEulerAngles.z), Time.deltaTime * 10);

        float height = target.localPosition.y - heightAmount / 2 + heightAmount * lerp2;
        go.transform.localPosition = Vector3.Lerp(go.transform.localPosition, new Vector3(target.localPosition.x, height, target.localPosition.z), Time.deltaTime * 10);
    }

    /// <summary>
    /// Slides the body row one step. transforms and objects line up slot by slot from off-screen
    /// right to off-screen left, and each object moves from slot i to slot i + indexModifier, so
    /// indexModifier must be 1 or -1; the end slot that would step outside the list is null.
    /// bodyIndex must already be advanced, since the incoming outfit is taken relative to the new
    /// index.
    /// </summary>
    private IEnumerator changeClothes(int indexModifier, int selectedBody)
    {
        List<Transform> transforms = new List<Transform> { outOfBoundsRight, rightBodyPosition, avatarSystem.transform, leftBodyPosition, outOfBoundsLeft };
        List<GameObject> objects = new List<GameObject> { null, rBody, mBody, lBody, null };


        // The old centre copy is shown so it visibly slides aside once the real avatar's body is
        // destroyed below.
        mBody.SetActive(true);

        // With four bodies and bodyIndex already moved from 1 to 2, nextBody is 3, the outfit
        // entering from the right. Moving back from 1 to 0, prevBody wraps to 3 and enters from
        // the left.
        int nextBody = GetNextIndex(bodies, bodyIndex);
        int prevBody = GetPrevIndex(bodies, bodyIndex);

        GameObject newGO;

        if (indexModifier > 0)
        {
            newGO = InstantiateApparel("Avatar/" + AvatarOutfitResourceNames.BodyNames[bodies[nextBody]], !AvatarService.Body.Contains(bodies[nextBody]));
        }
        else
        {
            newGO = InstantiateApparel("Avatar/" + AvatarOutfitResourceNames.BodyNames[bodies[prevBody]], !AvatarService.Body.Contains(bodies[prevBody]));
        }

        newGO.transform.parent = this.transform;

        // The newcomer starts off-screen on the side the row moves away from: slot 0 on the right
        // when stepping forward, slot 4 on the left when stepping back.
        if (indexModifier > 0)
            objects[0] = newGO;
        else
            objects[4] = newGO;

        avatarSystem.DestroyBody();

        UnityEngine.Object.Instantiate(changeClothesParticles, particlePosition.transform.position, changeClothesParticles.transform.rotation);

        float t = 0.0f;
        // t grows by deltaTime/0.3, so the slide lasts about 0.3 seconds whatever the frame rate.
        float time = 0.3f;

        while (t < 1)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                {
                    // Bodies also scale between slots, unlike heads, so the slot transforms can
                    // differ in size.
                    objects[i].transform.position = Vector3.Lerp(transforms[i].position, transforms[i + indexModifier].position, swipeCurve.Evaluate(t));
                    objects[i].transform.localScale = Vector3.Lerp(transforms[i].localScale, transforms[i + indexModifier].localScale, swipeCurve.Evaluate(t));

                    if (!objects[i].name.Contains(QuestionmarkBodyIcon.name))
                        objects[i].transform.localEulerAngles = Vector3.Lerp(transforms[i].localEulerAngles, transforms[i + indexModifier].localEulerAngles, swipeCurve.Evaluate(t));
                }
            }

            t += Time.deltaTime / time;
            yield return null;
        }
        // Rebinding by offset: for 1, lBody gets the old centre, mBody the old right piece and
        // rBody the newcomer; for -1, lBody gets the newcomer, mBody the old left piece and rBody
        // the old centre.
        lBody = objects[3 - indexModifier];
        mBody = objects[2 - indexModifier];
        rBody = objects[1 - indexModifier];

        // The piece pushed into the far off-screen slot is destroyed: the old right one when
        // stepping back, the old left one when stepping forward.
        if (indexModifier < 0)
            GameObject.Destroy(objects[1]);
        else
            GameObject.Destroy(objects[3]);
        // The new centre is hidden again because switchBody next calls SetAvatar, which dresses
        // the real avatar in that outfit.
        mBody.SetActive(false);
    }

    /// <summary>
    /// Same slot sliding as changeClothes, but for heads, without scaling and with particles 0.4
    /// units higher; indexModifier must again be 1 or -1, and headIndex must already be advanced.
    /// </summary>
    private IEnumerator changeHeads(int indexModifier, int selectedHead)
    {
        List<Transform> transforms = new List<Transform> { outOfBoundsRight, rightHeadPosition, avatarSystem.transform, leftHeadPosition, outOfBoundsLeft };
        List<GameObject> objects = new List<GameObject> { null, rHead, mHead, lHead, null };

        mHead.SetActive(true);

        int nextHead = GetNextIndex(heads, headIndex);
        int prevHead = GetPrevIndex(heads, headIndex);

        GameObject newGO;

        if (indexModifier > 0)
        {
            newGO = InstantiateApparel("Avatar/" + AvatarOutfitResourceNames.HeadNames[heads[nextHead]], !AvatarService.Head.Contains(heads[nextHead]));
        }
        else
        {
            newGO = InstantiateApparel("Avatar/" + AvatarOutfitResourceNames.HeadNames[heads[prevHead]], !AvatarService.Head.Contains(heads[prevHead]));
        }

        newGO.transform.parent = this.transform;

        if (indexModifier > 0)
            objects[0] = newGO;
        else
            objects[4] = newGO;

        float t = 0.0f;
        float time = 0.3f;

        avatarSystem.DestroyHead();

        UnityEngine.Object.Instantiate(
            changeClothesParticles, 
            particlePosition.transform.position + Vector3.up * 0.4f,
            changeClothesParticles.transform.rotation);

        while (t < 1)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                {
                    objects[i].transform.position = Vector3.Lerp(transforms[i].position, transforms[i + indexModifier].position, swipeCurve.Evaluate(t));

                    if (!objects[i].name.Contains(QuestionMarkHead.name))
                        objects[i].transform.localEulerAngles = Vector3.Lerp(transforms[i].localEulerAngles, transforms[i + indexModifier].localEulerAngles, swipeCurve.Evaluate(t));
                }
            }
                

            t += Time.deltaTime / time;
            yield return null;
        }

        lHead = objects[3 - indexModifier];
        mHead = objects[2 - indexModifier];
        rHead = objects[1 - indexModifier];

        if (indexModifier < 0)
            GameObject.Destroy(objects[1]);
        else
            GameObject.Destroy(objects[3]);

        mHead.SetActive(false);
    }

    /// <summary>
    /// Removes all six previews and hides every lock and text frame; the null checks let it run on
    /// the first open, before any preview exists.
    /// </summary>
    private void destroyClothes()
    {
        if (lHead != null)
            GameObject.Destroy(lHead);
        if (lBody != null)
            GameObject.Destroy(lBody);
        if (mBody != null)
            GameObject.Destroy(mBody);
        if (rHead != null)
            GameObject.Destroy(rHead);
        if (rBody != null)
            GameObject.Destroy(rBody);
        if (mHead != null)
            GameObject.Destroy(mHead);

        foreach (GameObject go in HeadLocks)
            go.SetActive(false);

        foreach (GameObject go in BodyLocks)
            go.SetActive(false);

        foreach (GameObject go in TextFrameHead)
            go.SetActive(false);

        foreach (GameObject go in TextFrameBody)
            go.SetActive(false);
    }

    /// <summary>
    /// Rebuilds both carousels from ownership data. A saved selection the player doesn't own is
    /// reset to outfit 0 first, so the later index lookups search for an owned outfit or for 0.
    /// </summary>
    private void Initiate()
    {
        destroyClothes();

        bodies = new List<int>();
        heads = new List<int>();

        if (AvatarService.Body.Contains(avatarSystem.SelectedBody) == false)
            avatarSystem.SelectedBody = 0;

        if (AvatarService.Head.Contains(avatarSystem.SelectedHead) == false)
            avatarSystem.SelectedHead = 0;

        // The selection is owned at this point, so these copies keep their normal materials.
        // SetUnOwned later shows the real avatar, so this hidden centre copy only matters while it
        // slides aside.
        mBody = InstantiateApparel(avatarSystem.Bodies[avatarSystem.SelectedBody], false);
        mBody.SetActive(false);
        mHead = InstantiateApparel(avatarSystem.Heads[avatarSystem.SelectedHead], false);
        mHead.SetActive(false);

        //Authorize unlocked body outfits
        for (int c = 0; c < AvatarOutfitResourceNames.BodyNames.Length; c++)
            if (AvatarService.Body.Contains(c) == false && ExcludingOutfits(AvatarOutfitResourceNames.BodyNames[c]) == false)
                bodies.Add(c);

        // Unowned, non-excluded ids come first in id order, then owned ids in AvatarService order,
        // so an excluded outfit appears only when owned. Example: ids 0 to 4, owned [3, 0] and id
        // 1 excluded give [2, 4, 3, 0].
        bodies.AddRange(AvatarService.Body);

        // IndexOf returns -1 when the selection isn't in the list; GetNextIndex and GetPrevIndex
        // then give 0 and the last entry.
        bodyIndex = bodies.IndexOf(avatarSystem.SelectedBody);

        //Authorize unlocked hair outfits
        for (int c = 0; c < AvatarOutfitResourceNames.HeadNames.Length; c++)
            if (AvatarService.Head.Contains(c) == false && ExcludingOutfits(AvatarOutfitResourceNames.HeadNames[c]) == false)
                heads.Add(c);

        heads.AddRange(AvatarService.Head);

        headIndex = heads.IndexOf(avatarSystem.SelectedHead);

        int nextBody = GetNextIndex(bodies, bodyIndex);
        int nextHead = GetNextIndex(heads, headIndex);

        int prevBody = GetPrevIndex(bodies, bodyIndex);
        int prevHead = GetPrevIndex(heads, headIndex);


        // Frames were set to zero scale when the wardrobe last closed. They are restored here
        // because ShowObject grows an object back to the scale it finds.
        foreach (GameObject go in TextFrameHead)
            go.transform.localScale = Vector3.one;
        foreach (GameObject go in TextFrameBody)
            go.transform.localScale = Vector3.one;

        // Side previews are greyed exactly when their outfit is not owned.
        rBody = InstantiateApparel(avatarSystem.Bodies[bodies[nextBody]], !AvatarService.Body.Contains(bodies[nextBody]));
        rHead = InstantiateApparel(avatarSystem.Heads[heads[nextHead]], !AvatarService.Head.Contains(heads[nextHead]));

        lBody = InstantiateApparel(avatarSystem.Bodies[bodies[prevBody]], !AvatarService.Body.Contains(bodies[prevBody]));
        lHead = InstantiateApparel(avatarSystem.Heads[heads[prevHead]], !AvatarService.Head.Contains(heads[prevHead]));

        GameObject[] allObjects = {lBody, mBody, rBody, lHead, mHead, rHead};
        Transform[] allPositions = {leftBodyPosition, avatarSystem.transform, rightBodyPosition, leftHeadPosition, avatarSystem.transform, rightHeadPosition};

        // Pieces are placed at the slots' world positions; question-mark placeholders keep their
        // prefab rotation.
        for (int i = 0; i < allObjects.Length; i++)
        {
            allObjects[i].transform.parent = this.transform;
            allObjects[i].transform.position = allPositions[i].transform.position;

            if (!allObjects[i].name.Contains(QuestionmarkBodyIcon.name) && !allObjects[i].name.Contains(QuestionMarkHead.name))
                allObjects[i].transform.localRotation = allPositions[i].transform.localRotation;
        }

        // Shows the lock and price state for the starting selection.
        this.StartCoroutine(SetUnOwned());
    }

    /// <summary>
    /// Returns at once while a head switch is running. The index moves before the animation because
    /// changeHeads loads the outfit beyond the new centre. After the slide the real avatar gets the
    /// new head with the current body, and the flag clears only once SetUnOwned, including its
    /// short wait, has finished.
    /// </summary>
    private IEnumerator switchHead(int indexModifier)
    {
        if (isSwitchingHead == true)
            yield break;

        isSwitchingHead = true;

        // Head locks scale out right away; SetUnOwned shows the lock again if the new head is
        // unowned.
        foreach (GameObject go in HeadLocks)
            this.StartCoroutine(RemoveObject(go));

        if (indexModifier > 0)
        {
            headIndex = GetNextIndex(heads, headIndex);
        }
        else
        {
            headIndex = GetPrevIndex(heads, headIndex);
        }
        yield return this.StartCoroutine(changeHeads(indexModifier, headIndex));
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, heads[headIndex], bodies[bodyIndex], avatarSystem.SelectedExtra);
        yield return this.StartCoroutine(SetUnOwned());
        isSwitchingHead = false;
    }

    /// <summary>
    /// Body counterpart of switchHead, with the same order: guard, hide locks, move the index,
    /// slide, dress the avatar, refresh the lock state, clear the flag. Head and body switches have
    /// separate flags and can overlap.
    /// </summary>
    private IEnumerator switchBody(int indexModifier)
    {
        if (isSwitchingBody == true)
            yield break;

        isSwitchingBody = true;

        foreach (GameObject go in BodyLocks)
            this.StartCoroutine(RemoveObject(go));

        if (indexModifier > 0)
        {
            bodyIndex = GetNextIndex(bodies, bodyIndex);
        }
        else
        {
            bodyIndex = GetPrevIndex(bodies, bodyIndex);
        }

        yield return this.StartCoroutine(changeClothes(indexModifier, bodyIndex));
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, heads[headIndex], bodies[bodyIndex], avatarSystem.SelectedExtra);
        yield return this.StartCoroutine(SetUnOwned());
        isSwitchingBody = false;
    }

    /// <summary>
    /// Refreshes the locked look of both parts from the current indexes. An outfit counts as locked
    /// when it is not owned and its id is not 0. In that case the real avatar's renderer gets a
    /// greyscale shader, the lock appears, and a frame is shown: the price for shop outfits,
    /// otherwise an Available or Unavailable text from the prize-list scan. Owned outfits hide all
    /// their frames.
    /// </summary>
    private IEnumerator SetUnOwned()
    {
        bool wait = false;

        if (!AvatarService.Body.Contains(bodies[bodyIndex]) && bodies[bodyIndex] != 0)
        {
            // Greyscale goes on the avatar's current body renderer, not on a preview; reading
            // material gives that renderer its own material copy.
            Renderer rend = avatarSystem.currentBody.GetComponentInChildren<Renderer>();
            
            // Apply transparent shader for certain clothes
            if(ShouldUseTransparentShader(AvatarOutfitResourceNames.BodyNames[bodies[bodyIndex]]))
            {
                rend.material.shader = transparentGreyscaleShader;
            }
            else
            {
                rend.material.shader = outlineGreyscaleShader;
                rend.material.SetColor("_OutlineColor", highlightColor);
                // The same colour and 0.005 outline that InstantiateApparel gives greyed previews.
                rend.material.SetFloat("_Outline", 0.005f);
            }
            this.StartCoroutine(ShowObject(BodyLocks[1]));

            wait = true;

            string bodyName = AvatarOutfitResourceNames.BodyNames[bodies[bodyIndex]];

            if (ApparelIsShopOnly(bodyName))
            {
                IProduct product = GetShopItem(bodyName);

                // The flag stops a second scale-in of the shared holder and tells the head branch
                // that the body still needs it.
                if (showCoinsHolderBody == false)
                {
                    showCoinsHolderBody = true;
                    this.StartCoroutine(ShowObject(CoinHolder));
                }

                this.StartCoroutine(ShowObject(TextFrameBody[2]));
                this.StartCoroutine(RemoveObject(TextFrameBody[0]));
                this.StartCoroutine(RemoveObject(TextFrameBody[1]));

                // Text meshes are found by object name, so the price frame needs children named
                // Frame_Text and CoinText.
                TextMesh[] textmeshes = TextFrameBody[2].GetComponentsInChildren<TextMesh>();
                foreach(TextMesh textmesh in textmeshes)
                {
                    if(textmesh.name == "Frame_Text")
                    {
                        textmesh.text = TextResource.GetString(product.Name);
                    }

                    if(textmesh.name == "CoinText")
                    {
                        textmesh.text = product.Cost.ToString();
                    }

                }
            }
            else
            {
                // A locked non-shop outfit needs no coins, but the holder stays while the head
                // still shows a price.
                if (showCoinsHolderBody == true)
                {
                    if (showCoinsHolderHead == false) //if other part isn't locked either
                        this.StartCoroutine(RemoveObject(CoinHolder));
                }
                showCoinsHolderBody = false;

                this.StartCoroutine(RemoveObject(TextFrameBody[2]));

                bool foundClothes = false;

                // Scans the prize list up to the current world number. Example: in world 2 only
                // entries 0 and 1 are checked; a match shows frame 0 with the Available text, no
                // match shows frame 1 with Unavailable. The array needs at least that many
                // entries.
                for (int i = 0; i < WorldContainer.GetWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel")); i++)
                {
                    if(avatarOutfitsBody[i] == bodies[bodyIndex])
                    {
                        foundClothes = true;
                        break;
                    }      
                }

                if (foundClothes)
                {
                    this.StartCoroutine(RemoveObject(TextFrameBody[1]));
                    this.StartCoroutine(ShowObject(TextFrameBody[0]));
                    TextFrameBody[0].GetComponentInChildren<TextMesh>().text = TextResource.GetString("wardrobe.locked.clothing.dreamMachine.Available");
                }
                else
                {
                    this.StartCoroutine(RemoveObject(TextFrameBody[0]));
                    this.StartCoroutine(ShowObject(TextFrameBody[1]));
                    TextFrameBody[1].GetComponentInChildren<TextMesh>().text = TextResource.GetString("wardrobe.locked.clothing.dreamMachine.Unavailable");
                }
            }
        }
        else
        {
            // Owned outfits and id 0 clear every body frame; id 0 is handled here even when it
            // isn't in the owned list.
            if (showCoinsHolderBody == true)
            {
                if (showCoinsHolderHead == false) //if other part isn't locked either
                    this.StartCoroutine(RemoveObject(CoinHolder));
            }
            showCoinsHolderBody = false;
            foreach (GameObject go in TextFrameBody)
            {
                this.StartCoroutine(RemoveObject(go));
            }
        }

        // Same handling for the head, with its own renderer, lock, frames and coin flag.
        if (!AvatarService.Head.Contains(heads[headIndex]) && heads[headIndex] != 0)
        {
            Renderer rend = avatarSystem.currentHead.GetComponentInChildren<Renderer>();
            rend.material.shader = outlineGreyscaleShader;

            // Apply transparent shader for certain clothes
            if (ShouldUseTransparentShader(AvatarOutfitResourceNames.HeadNames[heads[headIndex]]))
            {
                rend.material.shader = transparentGreyscaleShader;
            }
            else
            {
                rend.material.shader = outlineGreyscaleShader;
                rend.material.SetColor("_OutlineColor", highlightColor);
                rend.material.SetFloat("_Outline", 0.005f);
            }

            this.StartCoroutine(ShowObject(HeadLocks[1]));

            wait = true;

            string headName = AvatarOutfitResourceNames.HeadNames[heads[headIndex]];

            if (ApparelIsShopOnly(headName))
            {
                IProduct product = GetShopItem(headName);

                if (showCoinsHolderHead == false)
                {
                    showCoinsHolderHead = true;
                    this.StartCoroutine(ShowObject(CoinHolder));
                }

                this.StartCoroutine(ShowObject(TextFrameHead[2]));
                this.StartCoroutine(RemoveObject(TextFrameHead[0]));
                this.StartCoroutine(RemoveObject(TextFrameHead[1]));

                TextMesh[] textmeshes = TextFrameHead[2].GetComponentsInChildren<TextMesh>();
                foreach (TextMesh textmesh in textmeshes)
                {
                    if (textmesh.name == "Frame_Text")
                    {
                        textmesh.text = TextResource.GetString(product.Name);
                    }

                    if (textmesh.name == "CoinText")
                    {
                        textmesh.text = product.Cost.ToString();
                    }
                }
            }
            else
            {
                if (showCoinsHolderHead == true)
                {
                    if (showCoinsHolderBody == false) //if other part isn't locked either
                        this.StartCoroutine(RemoveObject(CoinHolder));
                }
                showCoinsHolderHead = false;

                this.StartCoroutine(RemoveObject(TextFrameHead[2]));

                bool foundHead = false;

                for (int i = 0; i < WorldContainer.GetWorldByLevelNumber(UserPrefs.GetInt("CurrentLevel")); i++)
                {

                    if(avatarOutfitsHead[i] == heads[headIndex])
                    {
                        foundHead = true;
                        break;
                    }
                    
                }

                if (foundHead)
                {
                    this.StartCoroutine(RemoveObject(TextFrameHead[1]));
                    this.StartCoroutine(ShowObject(TextFrameHead[0]));
                    TextFrameHead[0].GetComponentInChildren<TextMesh>().text = TextResource.GetString("wardrobe.locked.clothing.dreamMachine.Available");
                }
                else
                {
                    this.StartCoroutine(RemoveObject(TextFrameHead[0]));
                    this.StartCoroutine(ShowObject(TextFrameHead[1]));
                    TextFrameHead[1].GetComponentInChildren<TextMesh>().text = TextResource.GetString("wardrobe.locked.clothing.dreamMachine.Unavailable");
                }
            }

        }
        else
        {
            if (showCoinsHolderHead == true)
            {
                if (showCoinsHolderBody == false) //if other part isn't locked either
                    this.StartCoroutine(RemoveObject(CoinHolder));
            }
            showCoinsHolderHead = false;
            foreach (GameObject go in TextFrameHead)
            {
                this.StartCoroutine(RemoveObject(go));
            }
        }

        // The pause runs only when a lock was shown. At 0.15 s it outlasts the roughly 0.11 s
        // ShowObject scale-in, so the calling switch keeps its flag set until the lock is up.
        if (wait)
        {
            yield return new WaitForSeconds(0.15f);
        }
         

    }

    /// <summary>
    /// Order matters: the shaders must be found before Initiate creates greyed previews, and
    /// LoadInfo must load the saved selection before Initiate reads it. The start values are taken
    /// after Initiate, so they already include any reset to 0.
    /// </summary>
    public void OpenWardrobe()
    { 
        //Find and store greyscale shaders
        outlineGreyscaleShader = Shader.Find("Toon/Greyscale Outline");
        transparentGreyscaleShader = Shader.Find("Sweet/ExtremeGreyscale");

        FadeManager.FadeIn(0.5f);
        this.gameObject.SetActive(true);
        History.Instance.OkToPopHistory = true;

        avatarSystem.LoadInfo();
        Initiate();

        startHead = avatarSystem.SelectedHead;
        startBody = avatarSystem.SelectedBody;
    }

    /// <summary>
    /// Loads and clones a prefab by resource path. With applyGreyScale, the first child renderer
    /// gets its own material using either the transparent greyscale shader or the outline greyscale
    /// shader with the highlight colour and a 0.005 outline.
    /// </summary>
    private GameObject InstantiateApparel(string path, bool applyGreyScale = true)
    {
        GameObject go = (GameObject) GameObject.Instantiate(ResourceHandler.Load(path));
        if (applyGreyScale)
        {
            Renderer rend = go.GetComponentInChildren<Renderer>();

            // Apply transparent shader for certain clothes
            if (ShouldUseTransparentShader(path))
            {
                rend.material.shader = transparentGreyscaleShader;
            }
            else
            {
                rend.material.shader = outlineGreyscaleShader;
                rend.material.SetColor("_OutlineColor", highlightColor);
                rend.material.SetFloat("_Outline", 0.005f);
            }
        }
        return go;
    }

    // Returns whether or not the clothes at the passed path should use the transparent shader
    private bool ShouldUseTransparentShader(string objectPath)
    {
        // A substring test, so it works on a full resource path or a bare outfit name.
        return objectPath.Contains("Dress_Pumpkin") || objectPath.Contains("Hair_Werewolf") || objectPath.Contains("Hair_Dracula");
    }

    private bool ApparelIsShopOnly(string objectPath)
    {
        // Also a substring match, so any name containing one of these styles, for example one
        // containing Hair_Cat, counts as a shop outfit.
        string[] validShopStyles = { "Hair_Pirate", "Dress_Pirate", "Dress_Surfer", "Hair_Surfer", "Hair_50s", "Dress_50s", "Dress_Cat", "Hair_Cat" };

        foreach (string style in validShopStyles)
        {
            if (objectPath.Contains(style))
            {
                return true;
            }
        }

        return false;
    }

    private GameObject InstantiateAndAddHighlight(GameObject obj)
    {
        return (GameObject)GameObject.Instantiate(obj);
    }

    /// <summary>
    /// Starts the closing sequence directly, while CloseWardrobe goes through History.PopHistory
    /// instead.
    /// </summary>
    public void Close()
    {
        this.StartCoroutine(IClose());
        
    }

    public void CloseWardrobe()
    {
        // Only the first call made while isClosing is false reaches PopHistory; later calls return
        // at once.
        if (isClosing == true)
            return;

        isClosing = true;

        History.Instance.PopHistory(null);
    }

    /// <summary>
    /// An unowned outfit still being previewed is swapped back to the one worn at opening before
    /// anything is saved. Example: opened in body 3 and browsed to unowned body 5, bodyIndex
    /// returns to the position of 3 and 3 is saved.
    /// </summary>
    private IEnumerator IClose()
    {
        FadeManager.FadeOut(0.5f);
        
        if (AvatarService.Body.Contains(bodies[bodyIndex]) == false)
            bodyIndex = bodies.IndexOf(startBody);

        if (AvatarService.Head.Contains(heads[headIndex]) == false)
            headIndex = heads.IndexOf(startHead);

        // SetAvatar runs before SaveAvatarSettings so the reverted values are the ones saved.
        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, heads[headIndex], bodies[bodyIndex], avatarSystem.SelectedExtra);
        avatarSystem.SaveAvatarSettings();

        AudioManager.Instance.PlaySound("Swipe Right");

        this.StartCoroutine(RemoveObject(BodyLocks[1]));
        this.StartCoroutine(RemoveObject(HeadLocks[1]));

        if (showCoinsHolderHead == true || showCoinsHolderBody == true)
        {
            showCoinsHolderBody = false;
            showCoinsHolderHead = false;
            this.StartCoroutine(RemoveObject(CoinHolder));
        }
        foreach(GameObject go in TextFrameHead)
        {
            this.StartCoroutine(RemoveObject(go));
        }
        foreach (GameObject go in TextFrameBody)
        {
            this.StartCoroutine(RemoveObject(go));
        }

        // Teardown waits for the fade so the previews disappear while the screen is covered.
        while (FadeManager.IsFadingOut) // Wait for the fade
        {
            yield return null;
        }

        destroyClothes();

        // Track avatar changes
        if (startHead != avatarSystem.SelectedHead)
            MetricsManager.MetaSetAvatar(avatarSystem.SelectedHead, null);

        // Head and body changes are reported separately, with null for the other part.
        if (startBody != avatarSystem.SelectedBody)
            MetricsManager.MetaSetAvatar(null, avatarSystem.SelectedBody);

        // Update menu avatar after change
        MainAvatar.LoadInfo();
        // Both avatars reload, then take the selection from avatarSystem so they match what was
        // just saved.
        MainAvatar.SetAvatar(avatarSystem.SelectedTexture, avatarSystem.SelectedHead, avatarSystem.SelectedBody, avatarSystem.SelectedExtra);

        MachineAvatar.LoadInfo();
        MachineAvatar.SetAvatar(avatarSystem.SelectedTexture, avatarSystem.SelectedHead, avatarSystem.SelectedBody, avatarSystem.SelectedExtra);

        // Deactivating this object below stops the scale-out coroutines started above, so the
        // frames are zeroed and disabled explicitly; Initiate restores their scale on the next
        // open.
        foreach(GameObject go in TextFrameHead)
        {
            go.transform.localScale = Vector3.zero;
        }
        foreach (GameObject go in TextFrameBody)
        {
            go.transform.localScale = Vector3.zero;
        }

        foreach (GameObject go in TextFrameHead)
            go.SetActive(false);
        foreach (GameObject go in TextFrameBody)
            go.SetActive(false);

        this.gameObject.SetActive(false);
        lockerRoomCamera.GetComponent<LockerRoom>().Pan("OutsideWardrobe", 0.6f, UITweener.Method.EaseIn);
    }

    /// <summary>
    /// Steps back with wrap-around: with 5 entries, 0 gives 4 and 3 gives 2. Any index below 1,
    /// including -1, goes to the last entry, and an empty list gives -1.
    /// </summary>
    private int GetPrevIndex(List<int> values, int index)
    {

        if (index < 1)
        {
            return values.Count - 1;
        }
        return index - 1;
    }

    /// <summary>
    /// Steps forward with wrap-around: with 5 entries, 4 gives 0 and 2 gives 3. Any index past
    /// Count - 2 wraps to 0, so a one-entry list at index 0 stays at 0.
    /// </summary>
    private int GetNextIndex(List<int> values, int index)
    {
        if (index > values.Count - 2)
        {
            return 0;
        }
        return index + 1;
    }

    /// <summary>
    /// Scales an active object to zero over about 0.2 s, then deactivates it and restores its
    /// original scale so a later ShowObject grows it back to full size. Inactive objects are left
    /// alone. Each step lerps from the current scale, so the shrink speeds up toward the end.
    /// </summary>
    private IEnumerator RemoveObject(GameObject obj)
    {
        if (!obj.activeSelf)
            yield break;

        Vector3 size = obj.transform.localScale;

        float t = 0;
        while (t < 1)
        {
            obj.transform.localScale = Vector3.Lerp(obj.transform.localScale, Vector3.zero, t);
            t += Time.deltaTime * 5.0f;
            yield return null;
        }

        obj.SetActive(false);
        obj.transform.localScale = size;
    }

    /// <summary>
    /// Grows an inactive object from zero to its stored scale in about 0.11 s, then sets that scale
    /// exactly because the loop stops just short of it. An object that is already active is left as
    /// it is, so repeated calls don't restart the animation.
    /// </summary>
    private IEnumerator ShowObject(GameObject obj)
    {
        if (obj.activeSelf)
            yield break;

        Vector3 size = obj.transform.localScale;

        float t = 0;
        obj.transform.localScale = Vector3.zero;
        obj.SetActive(true);
        while (t < 1)
        {
            obj.transform.localScale = Vector3.Lerp(obj.transform.localScale, size, t);
            t += Time.deltaTime * 9.0f;
            yield return null;
        }

        obj.transform.localScale = size;
    }

    /// <summary>
    /// The body flag is set after BuyOutfit returns; UpdateBoughtOutfit reads these flags to know
    /// which part to grant.
    /// </summary>
    public void BuyOutfitBody()
    {
        boughtHead = false;
        BuyOutfit(AvatarOutfitResourceNames.BodyNames[bodies[bodyIndex]]);
        boughtBody = true;
    }

    public void BuyOutfitHead()
    {
        boughtBody = false;
        BuyOutfit(AvatarOutfitResourceNames.HeadNames[heads[headIndex]]);
        boughtHead = true;
    }

    /// <summary>
    /// Only an outfit with a shop product opens the confirm popup, and UpdateBoughtOutfit is passed
    /// to it as the callback.
    /// </summary>
    private void BuyOutfit(string ResourceName)
    {
        IProduct item = GetShopItem(ResourceName);
        if(item != null)
        {
        NavigateConfirmPopup navigation = new NavigateConfirmPopup(ConfirmPopup, item, UpdateBoughtOutfit, false, false);
        History.Instance.PushHistory(navigation);
        }
    }

    /// <summary>
    /// Maps a resource name to a product id and returns null when the id is ProductID.None.
    /// </summary>
    private IProduct GetShopItem(string ResourceName)
    {
        ProductID productId = ProductFactory.GetProductIdByResourceName(ResourceName);

        if (productId != ProductID.None)
        {

            return ProductFactory.GetShopItem(productId);
        }

        return null;
    }

    /// <summary>
    /// Grants the part named by the bought flag, hides its frame and lock, and keeps the shared
    /// coin holder while the other part still shows a price. It then redresses the avatar and
    /// reruns SetUnOwned, which now finds the outfit owned and clears that part's frames.
    /// </summary>
    private void UpdateBoughtOutfit()
    {

        if (boughtHead)
        {
            if (!showCoinsHolderBody)
                this.StartCoroutine(RemoveObject(CoinHolder));
            showCoinsHolderHead = false;
            this.StartCoroutine(RemoveObject(TextFrameHead[1]));
            this.StartCoroutine(RemoveObject(HeadLocks[1]));
            AvatarService.AddHead(heads[headIndex]);
            boughtHead = false;
        }

        if (boughtBody)
        {
            if (!showCoinsHolderHead)
                this.StartCoroutine(RemoveObject(CoinHolder));
            showCoinsHolderBody = true;
            this.StartCoroutine(RemoveObject(TextFrameBody[1]));
            this.StartCoroutine(RemoveObject(BodyLocks[1]));
            AvatarService.AddBody(bodies[bodyIndex]);
            boughtBody = false;
        }

        UnityEngine.Object.Instantiate(
            changeClothesParticles,
            particlePosition.transform.position + Vector3.up * 0.4f,
            changeClothesParticles.transform.rotation);

        avatarSystem.SetAvatar(avatarSystem.SelectedTexture, heads[headIndex], bodies[bodyIndex], avatarSystem.SelectedExtra);
        this.StartCoroutine(SetUnOwned());
    }

    /// <summary>
    /// An exact name match, unlike the substring tests above; Initiate uses it to leave these
    /// outfits out of the carousel unless they are owned.
    /// </summary>
    private bool ExcludingOutfits(string outfitName)
    {
        string[] excludables = {"Dress_Standard", "Dress_Frankenstein", "Hair_Frankenstein", "Hair_Santa"};
        if (excludables.Contains(outfitName))
        {
            return true;
        }
        return false;

    }
}
