/*
 * Keeps a stack of navigators for back navigation. Each navigator is an object that opens a screen
 * or popup and can close it again. PushHistory opens an entry and stacks it. PopHistory, driven by
 * the Escape key or by callers, closes the top entry. When the stack is empty, PopHistory falls
 * back to a per-scene back action. One History component is meant to be kept across scene loads,
 * and the stack is cleared on each load except during the FlowerDustTutorial. The navigator
 * classes below wrap the concrete popups, camera swipes and scene loads, and each exposes the same
 * Navigate, NavigateBack and IsNavigating members.
 */
using Assets.Cysavan.Flowerpop.Shop;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Assets.Cysavan.AdventureFramework.NotificationPopup;

public class History : MonoBehaviour
{

    //
    // ----------
    // Singleton
    // ----------
    //

    private static History instance;
    private static Dictionary<string,int> rb;
    /// <summary>
    /// Top of the stack is the most recently opened screen; popping it closes that screen.
    /// </summary>
    private Stack<INavigator> _navigators = new Stack<INavigator>();

    /// <summary>
    /// AddComponent runs Awake on the new History right away, and that call is what assigns
    /// instance before the getter returns.
    /// </summary>
    public static History Instance
    {
        get
        {
            if (instance == null)
            {
                var container = new GameObject();
                container.AddComponent<History>();
                Instantiate(container);
            }
            return instance;
        }
    }

    public bool OkToPopHistory { get; set; }

    //
    // ------
    // Event
    // ------
    //

    private void Awake()
    {
        // The History that FindObjectOfType returns becomes the shared instance. Any other copy
        // destroys its own GameObject, and the survivor is marked to outlive scene loads.
        var existing = FindObjectOfType<History>();

        if (existing != null)
        {
            instance = existing;
        }

        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        // Back navigation starts enabled; callers can set this to false to make PopHistory do
        // nothing.
        OkToPopHistory = true;
    }

    private void Update()
    {
        // In Unity the Android back button also reports as Escape, so both trigger a pop.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PopHistory();
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        // While the FlowerDustTutorial preference is 1, the stack is carried into the new scene
        // instead of being emptied.
        if (UserPrefs.GetInt("FlowerDustTutorial", 0) == 1)
            return;

        _navigators.Clear();
    }

    //
    // -----
    // Logic
    // -----
    //

    public void PushHistory(INavigator navigator)
    {
        // The entry is pushed before Navigate runs, so it is already on the stack while its screen
        // opens.
        _navigators.Push(navigator);
        navigator.Navigate();
        ShowHistory();
    }

    public void PopHistory(INavigator removeThis = null)
    {
        // A pop is refused while popping is disabled, or while the top navigator is still
        // mid-transition (for example the hub-to-world camera pan).
        if (!OkToPopHistory) return;

        if (_navigators.Count != 0 && _navigators.Peek().IsNavigating)
            return;

        // With nothing stacked, Escape acts on the scene itself instead of on a popup.
        if (_navigators.Count == 0)
        {
            CustomSceneBack();
            return;
        }

        var isTypeFound = false;
        // When removeThis is given, the pop only goes ahead if that navigator is somewhere in the
        // stack. The entry actually popped is still the top one, which need not be removeThis.
        if (removeThis != null)
        {
            if (_navigators.Contains(removeThis))
            {
                var list = _navigators.ToArray();
                foreach (var navigator in list)
                {
                    if (navigator == removeThis)
                    {
                        isTypeFound = true;
                        break;
                    }
                }
            }

            if (!isTypeFound)
            {
                return;
            }
        }

        _navigators.Pop().NavigateBack();

        ShowHistory(removeThis);
    }

    /// <summary>
    /// Needed because of coin not enough window
    /// </summary>
    public void PopWithoutNavigate(INavigator removeThis = null)
    {
        // Removes the top entry without calling NavigateBack, for a caller whose window has
        // already closed itself. If removeThis is given but not stacked, nothing happens. An empty
        // stack makes Stack.Pop throw InvalidOperationException.
        if (removeThis != null && !_navigators.Contains(removeThis))
        {
            return;
        }

        _navigators.Pop();
    }

    private void CustomSceneBack()
    {
        // The back action depends on the scene. The hub quits the application, the game and bonus
        // scenes run the settings quit action, and world and shop fade out and load the scene one
        // level up. Any other scene name does nothing.
        switch (Application.loadedLevelName)
        {
            case "locker_room":
                Application.Quit();
                break;
            case "game_scene":
                var settings = FindObjectOfType<SettingsMenu>();
                settings.QuitPressed();
                break;
            case "bonus_scene":
                var bonusSettings = FindObjectOfType<SettingsMenu>();
                bonusSettings.QuitPressed();
                break;
            case "world":
                FadeManager.FadeOut(0.7f);
                Application.LoadLevelAsync("locker_room");
                break;
            case "shop":
                FadeManager.FadeOut(0.7f);
                Application.LoadLevelAsync("world");
                break;
        }
    }

    /// <summary>
    /// Builds a numbered list of the stack from top to bottom, such as "1: NavigatePopup". The text
    /// stays local to this method.
    /// </summary>
    private void ShowHistory(INavigator removeThis = null)
    {
        var sb = new StringBuilder();
        var array = _navigators.ToArray();

        for (int i = 0; i < _navigators.Count; i++)
        {
            sb.AppendLine((i + 1) + ": " + array[i].GetType());
        }
    }
}

/// <summary>
/// Opens the coin window with an optional product, listener and object, and closes it on back.
/// </summary>
public class NavigateCoinWindow : INavigator
{
    public CoinWindow coinWindow;
    public IProduct item;
    public ICoinWindowListener listener;
    public GameObject go;

    public NavigateCoinWindow(CoinWindow coinWindow, IProduct item = null, ICoinWindowListener listener = null, GameObject go = null)
    {
        this.coinWindow = coinWindow;
        this.item = item;
        this.listener = listener;
        this.go = go;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        coinWindow.Open(item, listener, go);
    }

    public void NavigateBack()
    {
        // On the way back in the world scene, the no-lives popup is shown again if it had been
        // open before the coin window covered it.
        if (NoLivesGUI.CurrentNoLives != null && Application.loadedLevelName == "world" && NoLivesGUI.CurrentNoLives.wasOpen)
        {
            NoLivesGUI.CurrentNoLives.gameObject.SetActive(true);
        }
        coinWindow.ClosePopup();
    }
}

public class NavigateConfirmPopup : INavigator
{
    private ConfirmPopup confirmPopup;
    private IProduct item;
    private System.Action onItemBoughtAction;
    private bool ignoreCoinCheck;
    private bool CoinHolderWithTween;

    public NavigateConfirmPopup(ConfirmPopup confirmPopup, IProduct item, System.Action onItemBoughtAction = null, bool ignoreCoinCheck = false, bool CoinHolderWithTween = true)
    {
        this.confirmPopup = confirmPopup;
        this.item = item;
        this.onItemBoughtAction = onItemBoughtAction;
        this.ignoreCoinCheck = ignoreCoinCheck;
        this.CoinHolderWithTween = CoinHolderWithTween;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        // The confirm popup receives this navigator as well, so it holds the entry it was opened
        // from.
        confirmPopup.Open(this, item, onItemBoughtAction, ignoreCoinCheck, CoinHolderWithTween);
    }

    public void NavigateBack()
    {
        confirmPopup.ClosePopup();
    }
}

/// <summary>
/// Swipes the hub camera toward the machine with Swipe(true) and back with Swipe(false).
/// </summary>
public class NavigateFromHubToMachine : INavigator
{
    LockerRoom lockerRoom;
    public NavigateFromHubToMachine(LockerRoom lockerRoom)
    {
        this.lockerRoom = lockerRoom;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        lockerRoom.Swipe(true);
    }

    public void NavigateBack()
    {
        lockerRoom.Swipe(false);
    }
}

/// <summary>
/// Opening uses the same Swipe(false) as the machine navigator's back step. Going back closes the
/// wardrobe rather than swiping.
/// </summary>
public class NavigateFromHubToWardrobe : INavigator
{
    LockerRoom lockerRoom;
    Wardrobe wardrobe;
    public NavigateFromHubToWardrobe(LockerRoom lockerRoom, Wardrobe wardrobe)
    {
        this.lockerRoom = lockerRoom;
        this.wardrobe = wardrobe;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        lockerRoom.Swipe(false);
    }

    public void NavigateBack()
    {
        wardrobe.Close();
    }
}

/// <summary>
/// A component rather than a plain object, because opening runs a coroutine. It removes itself with
/// Destroy(this) when it finishes.
/// </summary>
public class NavigateFromHubToWorld : MonoBehaviour, INavigator
{
    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        StartCoroutine(NavigateEnumerator());
    }

    private IEnumerator NavigateEnumerator()
    {
        // IsNavigating stays true for the whole pan, which makes PopHistory ignore Escape until
        // the scene switch is released.
        IsNavigating = true;
        var cam = Camera.main.GetComponent<LockerRoom>();
        if (cam != null)
        {
            cam.Pan("Window", 0.9f, UITweener.Method.EaseIn);
        }

        var hasPro = true;
        var load = Application.LoadLevelAsync("world");
        if (hasPro)
        {
            // The world scene loads in the background but is held from activating until the camera
            // pan reports finished. hasPro is always true here.
            load.allowSceneActivation = false;
        }

        while (!cam.IsFinished())
        {
            yield return null;
        }

        if (hasPro)
        {
            load.allowSceneActivation = true;
        }

        IsNavigating = false;
        Destroy(this);
    }

    public void NavigateBack()
    {
        // Going back fades out and loads the hub scene, without waiting for the fade.
        FadeManager.FadeOut(0.7f);
        Application.LoadLevelAsync("locker_room");
        Destroy(this);
    }
}

/// <summary>
/// Opens the level popup for the given map settings, level index and reload flag, and closes it on
/// back.
/// </summary>
public class NavigateLevelPopup : INavigator
{
    private LevelPopup levelPopup;
    private MapSettings settings;
    private int index;
    bool reload;

    public NavigateLevelPopup(LevelPopup levelPopup, MapSettings settings, int index, bool reload)
    {
        this.levelPopup = levelPopup;
        this.settings = settings;
        this.index = index;
        this.reload = reload;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        levelPopup.OpenLevel(settings, index, reload);
    }

    public void NavigateBack()
    {
        levelPopup.Close();
    }
}

/// <summary>
/// Opens the no-lives popup with an optional callback for when a life is bought, and closes it on
/// back.
/// </summary>
public class NavigateNoLives : MonoBehaviour, INavigator
{
    NoLivesGUI noLivesPopup;
    System.Action onLifeBoughtAction;


    public NavigateNoLives(NoLivesGUI noLivesPopup, System.Action onLifeBoughtAction = null)
    {
        this.noLivesPopup = noLivesPopup;
        this.onLifeBoughtAction = onLifeBoughtAction;
    }
    #region INavigator implementation

    public bool IsNavigating
    {
        get;
        set;
    }

    public void Navigate()
    {
        noLivesPopup.Open(onLifeBoughtAction);
    }

    public void NavigateBack()
    {
        noLivesPopup.ClosePopup();
    }

    #endregion
}

/// <summary>
/// Opens the notification popup with the stored template, and closes it on back.
/// </summary>
public class NavigateNotificationPopup : MonoBehaviour, INavigator
{
    private NotificationPopupView notificationPopup;
    private INotificationPopup template;

    public NavigateNotificationPopup(NotificationPopupView notificationPopup, INotificationPopup template)
    {
        this.notificationPopup = notificationPopup;
        this.template = template;
    }

    public bool IsNavigating
    {
        get;
        set;
    }

    public void Navigate()
    {
        this.notificationPopup.Open(this.template);
    }

    public void NavigateBack()
    {
        this.notificationPopup.ClosePopup();
    }
}

/// <summary>
/// A general-purpose navigator for any IPopup, mapping Navigate and NavigateBack to OpenPopup and
/// ClosePopup.
/// </summary>
public class NavigatePopup : INavigator
{
    private IPopup popup;

    public NavigatePopup(IPopup popup)
    {
        this.popup = popup;
    }

    public bool IsNavigating { get; set; }

    public void Navigate()
    {
        popup.OpenPopup();
    }

    public void NavigateBack()
    {
        popup.ClosePopup();
    }
}

/// <summary>
/// Opens the send-gift popup in the given gift popup type, and closes it on back.
/// </summary>
public class NavigateSendGiftPopup : INavigator
{
    private SendGiftPopup sendGiftPopup;
	private GiftPopupType giftPopupType;

    public NavigateSendGiftPopup(SendGiftPopup sendGiftPopup, GiftPopupType giftPopupType)
	{
        this.sendGiftPopup = sendGiftPopup;
		this.giftPopupType = giftPopupType;
    }

    public void Navigate()
    {
        sendGiftPopup.Open(giftPopupType);
    }

    public void NavigateBack()
    {
        sendGiftPopup.ClosePopup();
    }

    public bool IsNavigating { get; set; }
}
