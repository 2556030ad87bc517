/*
 * Drives a paged help screen that pauses the game while it is open and restores the previous state
 * when it closes. Start wires everything in a fixed order: interface lookups and hiding, the page
 * list, the arrow buttons and one pagination dot per page, then page 0 and the version label.
 * SetPage is the single place that changes the visible page, and both arrows and swipes go through
 * it. Open and Close only push or pop a NavigatePopup on History, while OpenPopup and ClosePopup
 * do the showing, pausing and hiding.
 */
using System;
using System.Linq;
using Cysavan.Flowerpop.GUI.HelpMenu;
using Assets.Cysavan.AdventureFramework.i18n;
using Assets.Cysavan.Flowerpop.GUI.NGUIExtensions;
using Assets.Cysavan.Extensions;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.Help
{
    public class HelpMenu : SweetMonoBehaviour, IPopup
    {
        /// <summary>
        /// Horizontal spacing between neighbouring pagination dots, in the dots' local units.
        /// </summary>
        public int Width = 16;
        public TextMesh VerionNumber;
        private GameObject activePaginationDot;
        private int currentPage;
        private GameObject inactivePaginationDot;
        private UIEventedButton leftArrow;
        private GameObject[] pages;
        private GameObject[] paginationMarkers;
        private UIEventedButton rightArrow;
        private GameObject uiCamera;
        /// <summary>
        /// Game state captured by OpenPopup and put back by ClosePopup.
        /// </summary>
        private GameState cachedGameState;
        private SwipeDetector swipeDetector;
        private GameObject gameCenterButton;

        /// <summary>
        /// The order matters: SetupPaginationMarkers sizes its array from pages, and SetPage needs
        /// the pages, both arrows and the markers to exist already.
        /// </summary>
        public void Start()
        {
            SetupInterface();
            SetupPages();
            SetupPageButtons();
            SetupPaginationMarkers();
            SetPage(0);
            SetVersionNumber();
        }

        private void SetupInterface()
        {
            // The sign-in button is shown at startup; Update hides it once the player is
            // authenticated.
            gameCenterButton = GameObjectExtensions.FindChildByName(gameObject, "GooglePlay_Btn");

            if (gameCenterButton != null)
                gameCenterButton.SetActive(true); 

            swipeDetector = GetComponent<SwipeDetector>();
            uiCamera = GetComponentInChildren<UICamera>().gameObject;

            // Hide disables the UI camera and swipe detection, so the menu starts invisible until
            // OpenPopup runs.
            Hide();
        }

        private void Update()
        {
            // The activeSelf check makes this swap happen once, because later frames see the
            // button already deactivated and skip it.
            if (Social.localUser.authenticated && gameCenterButton != null && gameCenterButton.activeSelf)
            {
                gameCenterButton.SetActive(false);
                GameObjectExtensions.FindChildByName(gameObject, "GooglePlay_Connected").SetActive(true); 
            }
        }

        private void OnEnable()
        {
            // OnEnable runs before Start in Unity, so SetupInterface may not have fetched the
            // detector yet.
            if (swipeDetector == null)
            {
                swipeDetector = GetComponent<SwipeDetector>();
            }
            swipeDetector.Swipe += SwipeDetectorOnSwipe;
        }

        private void OnDisable()
        {
            swipeDetector.Swipe -= SwipeDetectorOnSwipe;
        }

        private void SwipeDetectorOnSwipe(SwipeEventArgs swipeEventArgs)
        {
            // A left swipe advances to the next page, like the right arrow, and a right swipe goes
            // back.
            switch (swipeEventArgs.Direction)
            {
                case SwipeDirection.Left:
                    OnRightClick(gameObject);
                    break;
                case SwipeDirection.Right:
                    OnLeftClick(gameObject);
                    break;
            }
        }

        public void GameCenterClick()
         {
             AchievementManager.AuthenticateGameCenter();
         }

        public void ShowAchievements()
         {
             Social.ShowAchievementsUI();
         }

        public void ShowLeaderboards()
         {
             Social.ShowLeaderboardUI();
         }

        public void OpenPopup()
        {
            // The state is cached before forcing PAUSED so that ClosePopup can return to whatever
            // state was running.
            cachedGameState = GameStateContainer.currentState;
            GameStateContainer.currentState = GameState.PAUSED;

            swipeDetector.enabled = true;
            uiCamera.SetActive(true);
            // Each tweener is reset before it plays forward, so the opening animations restart
            // from their beginning on every open.
            foreach (UITweener tweener in GetComponentsInChildren<UITweener>())
            {
                tweener.Reset();
                tweener.Play(true);
            }
        }
        
        /// <summary>
        /// Open the help menu and push it to history
        /// </summary>
        public void Open()
        {
            var history = new NavigatePopup(this);
            History.Instance.PushHistory(history);
        }

        public void ClosePopup()
        {
            Hide();
            GameStateContainer.currentState = cachedGameState;
        }

        public void Close()
        {
            History.Instance.PopHistory(null);
        }

        private void Hide()
        {
            uiCamera.SetActive(false);
            swipeDetector.enabled = false;
        }

        public void FacebookDisconnect()
        {
        }

        private void SetupPages()
        {
            // Pages are the direct children of "Pages" in hierarchy order, and that order is the
            // page order.
            pages =
                GameObjectExtensions.FindChildByName(gameObject, "Pages").transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
        }

        private void SetupPageButtons()
         {
             leftArrow = GameObjectExtensions.FindChildByName(gameObject, "LeftArrow").GetComponent<UIEventedButton>();
             rightArrow = GameObjectExtensions.FindChildByName(gameObject, "RightArrow").GetComponent<UIEventedButton>();

             leftArrow.Click += OnLeftClick;
             rightArrow.Click += OnRightClick;
         }

        private void SetupPaginationMarkers()
        {
            var paginationContainer = GameObjectExtensions.FindChildByName(gameObject, "Pagination");

            activePaginationDot = GameObjectExtensions.FindChildByName(gameObject, "ActivePaginationDot");
            inactivePaginationDot = GameObjectExtensions.FindChildByName(gameObject, "InactivePaginationDot");

            paginationMarkers = new GameObject[pages.Length];

            // The offset centres the row of dots on the container: with Width 16 and 5 pages it is
            // 32, giving x positions -32, -16, 0, 16 and 32.
            var offset = Width * (pages.Length - 1) / 2f;

            for (int i = 0; i < pages.Length; i++)
            {
                // Only the first dot is cloned from the active template, matching the initial page
                // 0; every other dot is an inactive clone.
                GameObject point = NGUITools.AddChild(paginationContainer, i == 0 ? activePaginationDot : inactivePaginationDot);
                point.transform.localPosition = Vector3.zero + new Vector3(i * Width - offset, 0, 0);
                point.transform.localScale = inactivePaginationDot.transform.localScale;
                paginationMarkers[i] = point;
            }

            // The templates only served as sources for cloning, so they are removed once every
            // marker exists.
            Destroy(activePaginationDot);
            Destroy(inactivePaginationDot);
        }

        private void OnLeftClick(GameObject obj)
        {
            SetPage(currentPage - 1);
        }

        private void OnRightClick(GameObject obj)
        {
            SetPage(currentPage + 1);
        }

        private void SetPage(int pageNumber)
        {
            var oldPage = currentPage;
            // Clamps to a valid index: with 3 pages, -1 becomes 0 and 3 becomes 2, so pressing an
            // arrow or swiping at either end leaves the page unchanged.
            currentPage = Math.Max(0, Math.Min(pageNumber, pages.Length - 1));

            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].SetActive(i == currentPage);
            }
            leftArrow.gameObject.SetActive(currentPage != 0);
            rightArrow.gameObject.SetActive(currentPage != pages.Length - 1);

            // The active dot always sits at paginationMarkers[currentPage]. Swapping both the
            // positions and the array slots moves it: going from page 0 to 1 with dots at -16 and
            // 0, the active dot moves to 0 and index 1, and the inactive one takes -16 and index
            // 0. If the page does not change, the swap does nothing.
            var oldDot = paginationMarkers[oldPage];
            var newDot = paginationMarkers[currentPage];
            var newDotPosition = newDot.transform.position;
            newDot.transform.position = oldDot.transform.position;
            paginationMarkers[oldPage] = newDot;
            oldDot.transform.position = newDotPosition;
            paginationMarkers[currentPage] = oldDot;
        }

        private void SetVersionNumber()
        {
            // Appends to the label's existing text, so whatever text the scene gives it stays as a
            // prefix.
            VerionNumber.text += AdventureSettings.AppVersion;

            if (AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
                VerionNumber.text += " <color=#e8961c>UserId: </color>" + AdventureFrameworkGrandWizard.Instance.user.UserId;
        }
    } 
}
