/*
 * Builds a character out of a texture prefab, an outfit body resource and a head resource placed
 * under this transform. For the player's own avatar, LoadInfo takes the selection indices from the
 * server user or UserPrefs, validates them and falls back to 0. SetAvatar then destroys the old
 * parts, instantiates the new ones, mirrors the indices onto the server user, and reconnects the
 * animators. SaveAvatarSettings posts those values to the server and, on success, stores the
 * Selected* indices locally. Update also lets the player spin the avatar by dragging, and the
 * animators turn the head toward the main camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class Avatar : SweetMonoBehaviour {
    /// <summary>
    /// This is the limit for spinSpeed in degrees per second. The drag handling in Update clamps to
    /// ±150.
    /// </summary>
    private const float maxSpeed = 150f;
    public bool isOwnUser = true;
    public float startRotation = 165f;
    public float spinSpeed = 10.25f;
    public bool allowSpin = false;
    /// <summary>
    /// When true, SetAvatar keeps out-of-range indices instead of resetting them to 0.
    /// </summary>
    public bool allowAllDresses = false;
    public float Scale = 1f;
    public List<string> Heads = new List<String>();
    public List<string> Bodies = new List<String>();
    public int SelectedTexture = 0;
    public int SelectedHead = 0;
    public int SelectedBody = 0;
    public int SelectedExtra = 0;
    public RuntimeAnimatorController AnimatorController;
    
    public UnityEngine.GameObject[] Textures;
    public UnityEngine.GameObject[] Extras;

    public UnityEngine.GameObject currentTexture { get; private set; }
    public UnityEngine.GameObject currentHead { get; private set; }
    public UnityEngine.GameObject currentBody { get; private set; }

    private UnityEngine.GameObject currentExtra;
    /// <summary>
    /// While this is true, SetAvatar never creates, places or re-layers an extra object.
    /// </summary>
    private bool hideExtra = true;
    private bool scaleApplied;
    private Animator[] animators;

    public bool preventLook = false;

    /// <summary>
    /// Passing true includes inactive children, so every part drawn later uses this avatar's layer.
    /// </summary>
    void setLayerRecursively(GameObject go) {
        Transform[] trans = go.GetComponentsInChildren<Transform>(true);
        foreach (Transform tran in trans) {
            tran.gameObject.layer = this.gameObject.layer;
        }
    }

    static string baseUrl = "user/";

    /// <summary>
    /// Unity calls this on IK passes, and Update also calls it every frame. Only in the "world"
    /// scene, each animator that is not running looks at the main camera with weight 0.75.
    /// </summary>
    void OnAnimatorIK() {
        if (Application.loadedLevelName != "world")
            return;

        if (Camera.main == null)
            return;

        if (animators == null)
            return;

        if (preventLook)
            return;

        foreach (var animator in animators) {
            if (animator.GetBool("Run"))
                continue;

            animator.SetLookAtPosition(Camera.main.transform.position);
            animator.SetLookAtWeight(0.75f);
        }
    }
    
    /// <summary>
    /// lastX holds the pointer's x from the previous frame. tapTimer is the remaining 0.15 s window
    /// in which a release counts as a tap.
    /// </summary>
    private float lastX = 0f;
    private float tapTimer = 0f;
    
    private float startTime;

    void Start() {
        startTime = Time.time;
        RefreshInfo();
    }

    /// <summary>
    /// This must run after the parts are instantiated, because each new body, head and texture
    /// brings its own Animator. SetAvatar calls it last for that reason.
    /// </summary>
    public void SetupAnimators() {
        animators = GetComponentsInChildren<Animator>();
        foreach (var animator in animators) {
            animator.runtimeAnimatorController = AnimatorController;
        }
    }

    /// <summary>
    /// isBool selects SetBool with bValue; otherwise the name fires a trigger on every animator.
    /// </summary>
    public void SetAnimation(string animationName, bool isBool = false, bool bValue = true) {
        foreach (var animator in animators) {
            if (animator == null)
                continue;

            if (isBool) {
                animator.SetBool(animationName, bValue);
            } else {
                animator.SetTrigger(animationName);
            }
        }
    }

    public void SetRotation(float rot) {
        transform.Rotate(Vector3.up, rot);
    }

    void Update() {
        OnAnimatorIK();
   
        if (allowSpin) {
            transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime);

            if (tapTimer > 0) {
                tapTimer -= Time.deltaTime;
                if (!Input.GetButton("Fire1")) {
                    // A release within 0.15 s of the press, with less than 1 px of movement,
                    // counts as a tap and stops the spin.
                    if (Mathf.Abs(Input.mousePosition.x - lastX) < 1) {
                        spinSpeed = 0;
                    }
                }
            }
            // GetButtonDown runs before the drag block, so on the first pressed frame lastX is
            // fresh and the drag delta is 0.
            if (Input.GetButtonDown("Fire1")) {
                lastX = Input.mousePosition.x;
                tapTimer = 0.15f;
            }
            if (Input.GetButton("Fire1")) {
                // Speed drops by each frame's horizontal pixel delta. For example, 10.25 dragged
                // 20 px right gives -9.75, which is kept. A drag of 8 px gives 2.25, which is
                // snapped to 0.
                float diff = (Input.mousePosition.x - lastX) / 1f;
                lastX = Input.mousePosition.x;
                spinSpeed -= diff;
                spinSpeed = Mathf.Clamp(spinSpeed, -maxSpeed, maxSpeed);
                if (Mathf.Abs(spinSpeed) < 5) {
                    spinSpeed = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the resource name lists from the enums. Server values overwrite UserPrefs when
    /// logged in. Each index must be listed in AvatarService and lie inside its list, or it becomes
    /// 0. For example, head 30 with 27 heads becomes 0.
    /// </summary>
    public void LoadInfo() {
        Heads.Clear();
        Bodies.Clear();

        foreach (AvatarOutfit outfit in Enum.GetValues(typeof(AvatarOutfit))) {
            Bodies.Add(outfit.ToResourceName());
        }


        foreach (AvatarHead h in Enum.GetValues(typeof(AvatarHead))) {
            Heads.Add(h.ToResourceName());
        }

        if (AdventureFrameworkGrandWizard.Instance.IsAuthenticated && AdventureFrameworkGrandWizard.Instance.user != null) {
            UserPrefs.SetInt("AvatarTexture", AdventureFrameworkGrandWizard.Instance.user.AvatarTexture);
            UserPrefs.SetInt("AvatarHead", AdventureFrameworkGrandWizard.Instance.user.AvatarHead);
            UserPrefs.SetInt("AvatarBody", AdventureFrameworkGrandWizard.Instance.user.AvatarBody);
            UserPrefs.SetInt("AvatarExtra", AdventureFrameworkGrandWizard.Instance.user.AvatarExtra);
        }

        var texture = UserPrefs.GetInt("AvatarTexture", 0);
        var head = AvatarService.Head.Contains(UserPrefs.GetInt("AvatarHead", 0)) ? UserPrefs.GetInt("AvatarHead", 0) : 0;
        var body = AvatarService.Body.Contains(UserPrefs.GetInt("AvatarBody", 0)) ? UserPrefs.GetInt("AvatarBody", 0) : 0;
        var extra = AvatarService.Extra.Contains(UserPrefs.GetInt("AvatarExtra", 0)) ?  UserPrefs.GetInt("AvatarExtra", 0) : 0;

        if (texture >= Textures.Length)
            texture = 0;
        if (head >= Heads.Count)
            head = 0;
        if (body >= Bodies.Count)
            body = 0;
        if (extra >= Extras.Length)
            extra = 0;
        
        SelectedTexture = texture;
        SelectedHead = head;
        SelectedBody = body;
        SelectedExtra = extra;
    }

    public void RefreshInfo() {
        if (!isOwnUser)
            return;

        LoadInfo();
        SetAvatar(SelectedTexture, SelectedHead, SelectedBody, SelectedExtra);
    }

    /// <summary>
    /// For the player's own avatar, an index past the end wraps to 0. For example, head 26+1=27
    /// with 27 heads gives 0, which lets AvatarSelector cycle through the options.
    /// </summary>
    public void SetAvatar(int texture, int head, int body, int extra) {
        deleteIfExists();

        if (isOwnUser && !allowAllDresses && texture >= Textures.Length) {
            texture = 0;
        }
        if (isOwnUser && !allowAllDresses && head >= Heads.Count) {
            head = 0;
        }
        if (isOwnUser && !allowAllDresses && body >= Bodies.Count) {
            body = 0;
        }
        if (isOwnUser && !allowAllDresses && extra >= Extras.Length) {
            extra = 0;
        }
        
        // The server user model is updated here, but nothing is sent until SaveAvatarSettings.
        if(isOwnUser && AdventureFrameworkGrandWizard.Instance.IsAuthenticated && AdventureFrameworkGrandWizard.Instance.user != null) {
            AdventureFrameworkGrandWizard.Instance.user.AvatarTexture = texture;
            AdventureFrameworkGrandWizard.Instance.user.AvatarHead = head;
            AdventureFrameworkGrandWizard.Instance.user.AvatarBody = body;
            AdventureFrameworkGrandWizard.Instance.user.AvatarExtra = extra;
        }

        SelectedTexture = texture;
        // These stored indices fall back to 0 if AvatarService does not list them. They are what
        // avatarSaved writes to UserPrefs.
        SelectedHead = isOwnUser && !AvatarService.Head.Contains(head) ? 0 : head;
        SelectedBody = isOwnUser && !AvatarService.Body.Contains(body) ? 0 : body;
        SelectedExtra = isOwnUser && !AvatarService.Extra.Contains(extra) ? 0 : extra;
        
        currentTexture = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(Textures[texture]);
        currentBody = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(ResourceHandler.Load(((AvatarOutfit)body).ToResourceName()), transform.position, transform.rotation);
        currentHead = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(ResourceHandler.Load(((AvatarHead)head).ToResourceName()));
        if (!hideExtra) {
            currentExtra = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(Extras[extra]);
        }

        currentTexture.transform.parent = transform;
        currentBody.transform.parent = transform;

        currentTexture.transform.position = transform.position;
        currentTexture.transform.rotation = transform.rotation;
        currentBody.transform.rotation = transform.rotation;
        currentBody.transform.position = transform.position;

        var transforms = currentTexture.GetComponentsInChildren<Transform>();
        Transform headTransform = null;
        
        // The head attaches to the first child tagged "AvatarHead". A head with a SkinnedHead
        // component attaches to the avatar root instead, and with no tagged child the head stays
        // unparented.
        foreach (var childTransform in transforms) {
            if (childTransform.tag == "AvatarHead") {
                headTransform = childTransform;
                break;
            }
        }

        if(headTransform) {
            currentHead.transform.parent = (currentHead.GetComponent<SkinnedHead>() == null)? headTransform : transform;
        }

        if (!hideExtra) {
            currentExtra.transform.position = transform.position;
            currentExtra.transform.rotation = transform.rotation;
            // GameObject.Find searches the whole scene, so the extra attaches to the first "Bip001
            // necklace" found, which may belong to another avatar.
            if (GameObject.Find("Bip001 necklace")) {
                currentExtra.transform.parent = GameObject.Find("Bip001 necklace").transform;
            }
        }

        // Scale multiplies the avatar's scale on the first SetAvatar only, so repeated calls keep it.
        if (!scaleApplied) {
            transform.localScale *= Scale;
            scaleApplied = true;
        }

        currentHead.transform.position = transform.position;
        currentHead.transform.rotation = transform.rotation;

        setLayerRecursively(currentTexture);
        setLayerRecursively(currentBody);
        setLayerRecursively(currentHead);

        if (!hideExtra) {
            setLayerRecursively(currentExtra);
        }

        SetupAnimators();
    }

    /// <summary>
    /// Unlike Scale, this compounds: two calls with 2 give four times the size.
    /// </summary>
    public void Rescale(float newScale) {
        transform.localScale *= newScale;
    }

    public void SaveAvatarSettings() {
        if (!isOwnUser)
            return;
        
        // Without a logged-in user, the selection is stored locally only, through
        // avatarSaved(null).
        if(!AdventureFrameworkGrandWizard.Instance.IsAuthenticated || AdventureFrameworkGrandWizard.Instance.user == null) {
            avatarSaved(null);
            return;
        }

        var data = new System.Collections.Hashtable(5)
        {
            { "Token", AdventureFrameworkGrandWizard.Instance.AuthToken },
            { "AvatarTexture", AdventureFrameworkGrandWizard.Instance.user.AvatarTexture },
            { "AvatarHead", AdventureFrameworkGrandWizard.Instance.user.AvatarHead },
            { "AvatarBody", AdventureFrameworkGrandWizard.Instance.user.AvatarBody },
            { "AvatarExtra", AdventureFrameworkGrandWizard.Instance.user.AvatarExtra },
        };

        var request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UpdateAvatar/", data) { maximumRetryCount = 2 };
        request.Send(avatarSaved, 3000);
    }

    private void avatarSaved(HTTP.Request request) {
        // Only a response with a non-200 status skips the local save. A null request or a missing
        // response still writes the Selected* values.
        if (request != null && request.response != null && request.response.status != 200) {
            return;
        }

        UserPrefs.SetInt("AvatarTexture", SelectedTexture);
        UserPrefs.SetInt("AvatarHead", SelectedHead);
        UserPrefs.SetInt("AvatarBody", SelectedBody);
        UserPrefs.SetInt("AvatarExtra", SelectedExtra);
    }

    /// <summary>
    /// Destroy with delay 0 removes the objects at the end of the frame, so the old and new parts
    /// briefly coexist.
    /// </summary>
    private void deleteIfExists() {
        if (currentTexture != null) {
            Destroy(currentTexture, 0f);
        }
        if (currentHead != null) {
            Destroy(currentHead, 0f);
        }
        if (currentBody != null) {
            Destroy(currentBody, 0f);
        }
        if (currentExtra != null) {
            Destroy(currentExtra, 0f);
        }
    }

    /// <summary>
    /// The reference is not cleared, but Unity's null check treats the destroyed object as null, so
    /// deleteIfExists skips it later.
    /// </summary>
    public void DestroyHead() {
        GameObject.Destroy(currentHead);
    }

    public void DestroyBody() {
        GameObject.Destroy(currentBody);
    }
}
