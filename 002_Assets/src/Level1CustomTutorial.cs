/*
 * Scripted level-one aiming lesson, run as a state machine in Update. After a 1.5 s delay and a
 * tap that removes the avatar, a hand pointer steers the cannon's aim. A tap starts the swipe,
 * which locks once the cannon leans far enough toward the target, and a second tap shoots. After
 * the ball is gone and the cannon has reloaded, remaining blue pegs are marked and the object
 * destroys itself. The state checks are separate ifs, so a state set early in Update can be
 * handled later in the same frame.
 */
using System.Collections;
using UnityEngine;
using Assets.Cysavan.Extensions;
using Assets.Cysavan.AdventureFramework.i18n;

internal class Level1CustomTutorial : SweetMonoBehaviour
{
    public GameObject Hand;
    public GameObject beam;
    public GameObject InfoFrame;
    public TextMesh InfoText;

    private GameObject[] aimObjects = new GameObject[3];
    public GameObject AimObject;
    /// <summary>
    /// These are fixed world lock points. Only the sign of x decides which lean locks, and z 49
    /// matches prevAim's starting depth.
    /// </summary>
    private Vector3[] aimTargets = new Vector3[] {
new Vector3(20.7f, 13.7f, 49), 
new Vector3(-20.7f, 13.7f, 49), 
new Vector3(0, -10, 49), 
};

    /// <summary>
    /// This allows one guided shot: the first shot raises curTarget to 1, which equals MAX_TARGETS,
    /// so WAITFORRELOAD then finishes.
    /// </summary>
    private const int MAX_TARGETS = 1;
    private Camera guiCamera;
    private PeggleCannon cannon;
    private Vector3 aimTarget;
    private bool hasAimed = false;
    private GameObject avatar;
    private int curTarget = 0;
    /// <summary>
    /// Time.time when the last ball left play; WAITFORRELOAD waits at least 0.4 s past it.
    /// </summary>
    private float reloadStartTime = 0;
    private TutorialState currentState = TutorialState.INIT_AVATAR_TUTORIAL;
    private Vector3 prevAim = new Vector3(0, 0, 49.0f);
    bool remainingSetup = false;
    bool hasRemainingFlowers = false;
    float time = 1.5f;

    private enum TutorialState
    {
        INIT_AVATAR_TUTORIAL,
        AVATAR_TUTORIAL,
        INIT_SWIPE,
        START,
        TUTORIAL,
        SWIPE,
        LOCKED,
        FINISHED,
        WAITFORBALL,
        WAITFORRELOAD,

    }

    public void Start()
    {
        guiCamera = gameObject.GetComponentInParents<Camera>();
        cannon = FindObjectOfType<PeggleCannon>();
        Hand.SetActive(false);
        InfoFrame.SetActive(false);
    }

    public void Update()
    {
        if (currentState == TutorialState.INIT_AVATAR_TUTORIAL)
        {
            avatar = GameObject.Find("AvatarSystem(Clone)");
            if(time > 0)
            {
                time -= Time.deltaTime;
                return;
            }
            currentState = TutorialState.AVATAR_TUTORIAL;
            return;   
        }
        if (currentState == TutorialState.AVATAR_TUTORIAL)
        {
            if (Input.GetMouseButtonDown(0))
            {
                if(avatar)  Destroy(avatar);
                Hand.SetActive(true);
                currentState = TutorialState.INIT_SWIPE;
            }
            return;
        }
        if (currentState == TutorialState.INIT_SWIPE)
        {
            // Init switches to START after 0.2 s; until then this branch reruns each frame,
            // refreshing the text and the beam.
            StartCoroutine(Init());
            InfoText.text = TextResource.GetString("tutorial.levelOneSwipe1");

            // Projects the cannon through the main camera's viewport into the GUI camera at the
            // beam's own depth, so the beam sits over the cannon on screen.
            var p = Camera.main.WorldToViewportPoint(cannon.transform.position);
            p.z = beam.transform.position.z;
            beam.transform.position = guiCamera.ViewportToWorldPoint(p);
        }
        if (currentState == TutorialState.START)
        {
            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
            // No return follows, so the TUTORIAL branch below also runs this frame.
            currentState = TutorialState.TUTORIAL;
            SetUpAimObject(curTarget);
        }
        if (currentState == TutorialState.TUTORIAL)
        {
            InfoFrame.SetActive(true);
            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
            // Converts the hand's GUI position to a screen point, then to a world point at
            // game-object depth, giving the aim point under the hand.
            var mPos = guiCamera.WorldToScreenPoint(Hand.transform.position);
            mPos.z = PeggleCamera.GameObjectZ;
            if (!hasAimed)
            {
                // Each frame covers 7 × deltaTime of the remaining distance, about 11.7% at 60
                // fps, so the cannon eases after the hand instead of snapping.
                var newAim = Vector3.Lerp(prevAim, Camera.main.ScreenToWorldPoint(mPos), Time.deltaTime * 7.0f);
                cannon.Controller.AimCannonAt(newAim);
                prevAim = newAim;
            }
        }
        if (currentState == TutorialState.SWIPE)
        {
            InfoFrame.SetActive(false);
            // dir is -up; an x beyond 0.78 means it leans more than about 51 degrees from vertical
            // toward that side.
            var dir = -cannon.transform.up;
            // Keeps prevAim 3 units along dir, so the smoothing restarts from the current aim if
            // the swipe is released.
            prevAim = cannon.transform.position - cannon.transform.up * 3.0f;
            // Target 0 (x 20.7) locks only on a rightward lean and target 1 (x -20.7) only on a
            // leftward one; x 0 matches neither.
            if ((aimTargets[curTarget].x > 0 && dir.x > 0.78) || (aimTargets[curTarget].x < 0 && dir.x < -0.78))
            {
                aimTarget = aimTargets[curTarget];
                InfoFrame.SetActive(true);
                currentState = TutorialState.LOCKED;
                InfoText.text = TextResource.GetString("tutorial.levelOneAim.device");
            }
        }
        if (currentState == TutorialState.LOCKED)
        {
            if (curTarget < MAX_TARGETS)
            {
                cannon.Controller.AimCannonAt(aimTarget);
                prevAim = aimTarget;
            }
            else
            {
                InfoText.text = TextResource.GetString("tutorial.levelOneSwipe3");
            }
        }
        if (currentState == TutorialState.WAITFORBALL)
        {
            if (!cannon.IsReloading)
            {
                cannon.Controller.AimCannonAt(aimTarget);
            }
            if (LevelData.NumBallsAlive() < 1)
            {
                currentState = TutorialState.WAITFORRELOAD;
                reloadStartTime = Time.time;
                return;
            }
        }
        if (currentState == TutorialState.WAITFORRELOAD)
        {
            if (Time.time < reloadStartTime + 0.4f || cannon.IsReloading)
            {
                return;
            }
            // Reached after the first shot, when curTarget is 1. It marks the remaining blue pegs,
            // runs the second level-one tutorial if any were found, and finishes.
            if (curTarget == MAX_TARGETS)
            {
                SetUpAimObject(curTarget);
                if (hasRemainingFlowers)
                {
                    TutorialManager.Instance.RunTutorial(TutorialInvokeTypes.First_time_level_one_second);
                }
                Finish();
                return;
            }
            Hand.SetActive(true);
            InfoFrame.SetActive(true);
            // The text key follows the target; for example, curTarget 0 gives
            // tutorial.levelOneSwipe1.
            InfoText.text = TextResource.GetString("tutorial.levelOneSwipe" + (curTarget + 1));
            GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
            currentState = TutorialState.TUTORIAL;

            SetUpAimObject(curTarget);
            prevAim = aimTarget;
        }

        // Taps are read after the state checks, so a state entered earlier this frame can react to
        // the same tap.
        if (Input.GetMouseButtonDown(0))
        {
            if (currentState == TutorialState.TUTORIAL)
            {
                currentState = TutorialState.SWIPE;
                GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
                Hand.SetActive(false);
                hasAimed = true;
            }
            else if (currentState == TutorialState.LOCKED)
            {
                Shoot();
                // With MAX_TARGETS 1 the first shot makes curTarget 1, which is not above 1, so
                // WAITFORRELOAD does the finishing.
                curTarget++;
                if (curTarget > MAX_TARGETS)
                {
                    Finish();
                }
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Any release hides every cached marker, and a release during SWIPE returns to the
            // hand demonstration.
            foreach (var o in aimObjects)
            {
                if (o)
                    o.SetActive(false);
            }

            if (currentState == TutorialState.SWIPE)
            {
                currentState = TutorialState.TUTORIAL;
                
                SetUpAimObject(curTarget);
                Hand.SetActive(true);
                InfoText.text = TextResource.GetString("tutorial.levelOneSwipe" + (curTarget + 1));
            }
        }
    }

    private void Shoot()
    {
        // The game state is RUNNING only for the shoot call and is then put back to the swipe
        // tutorial state.
        GameStateContainer.currentState = GameState.RUNNING;
        cannon.shoot();
        GameStateContainer.currentState = GameState.TUTORIAL_RUNNING_SWIPE;
        currentState = TutorialState.WAITFORBALL;
        InfoFrame.SetActive(false);
        hasAimed = false;
    }

    private void SetUpAimObject(int index)
    {
        if (index == 1)
        {
            SetUpRemainingAims();
            return;
        }
        if (aimObjects[index])
        {
            aimObjects[index].SetActive(true);
        }
        else
        {
            // A new marker for index 0 goes on the rightmost blue peg, matching target 0's
            // rightward lock.
            aimObjects[index] = (GameObject)Instantiate(AimObject);

            switch (index)
            {
                case 0:
                    aimObjects[index].transform.position = GetRightMostBluePeg();
                    break;
                case 1:
                    aimObjects[index].transform.position = GetLeftMostBluePeg();
                    break;
            }
            var ts = aimObjects[index].GetComponent<TweenScale>();
            ts.to = Vector3.one;
            ts.style = UITweener.Style.PingPong;
            ts.Play(true);
            aimObjects[index].SetActive(true);
            // rotation
            aimObjects[index].GetComponent<TweenRotation>().Play(true);
        }
    }

    private void SetUpRemainingAims()
    {
        if (remainingSetup)
        {
            return;
        }

        GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");

        foreach (GameObject peg in pegs)
        {
            // Only live blue pegs count: the name must contain BluePeg, an IPeg must be present,
            // and the peg must not be scheduled for kill.
            if (!peg.name.Contains("BluePeg")) continue;
            IPeg p = (IPeg)peg.GetComponent(typeof(IPeg));
            if (p == null) continue;
            if (p.ScheduledForKill())
                continue;
            Debug.Log("found blue flower");
            hasRemainingFlowers = true;
            GameObject helper = (GameObject)Instantiate(AimObject);
            var ts = helper.GetComponent<TweenScale>();
            ts.to = Vector3.one;
            ts.style = UITweener.Style.PingPong;
            ts.Play(true);

            // rotation
            var rotation = new GameObject();
            rotation.transform.parent = peg.transform;
            rotation.transform.localPosition = Vector3.zero;

            helper.SetActive(true);
            helper.GetComponent<TweenRotation>().Play(true);
            helper.transform.parent = rotation.transform;
            helper.transform.localPosition = Vector3.zero;

            rotation.transform.localScale = Vector3.one * 2;
        }
    }

    private Vector3 GetLeftMostBluePeg()
    {
        // Starts at x 200 and keeps each blue peg at or left of the best so far, so the lowest x
        // wins and ties go to the later peg. With no blue pegs it returns (200, 0, 0).
        Vector3 newTarget = new Vector3(200, 0, 0);

        GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
        foreach (GameObject peg in pegs)
        {
            if (peg.transform.position.x > newTarget.x) continue;
            if (!peg.name.Contains("BluePeg")) continue;
            newTarget = peg.transform.position;
        }
        return newTarget;
    }

    private Vector3 GetMiddleBluePeg()
    {
        // Keeps the blue peg with the smallest absolute x, meaning the one nearest the vertical
        // centre line.
        Vector3 newTarget = new Vector3(200, 0, 0);

        GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
        foreach (GameObject peg in pegs)
        {
            if (Mathf.Abs(peg.transform.position.x) > Mathf.Abs(newTarget.x)) continue;
            if (!peg.name.Contains("BluePeg")) continue;
            newTarget = peg.transform.position;
        }
        return newTarget;
    }

    private Vector3 GetRightMostBluePeg()
    {
        Vector3 newTarget = new Vector3(-200, 0, 0);

        GameObject[] pegs = GameObject.FindGameObjectsWithTag("Peg");
        foreach (GameObject peg in pegs)
        {
            if (peg.transform.position.x < newTarget.x) continue;
            if (!peg.name.Contains("BluePeg")) continue;
            newTarget = peg.transform.position;
        }
        return newTarget;
    }

    private void Finish()
    {
        // Destroy takes effect after this frame's update, so the marker cleanup below still runs.
        GameStateContainer.currentState = GameState.RUNNING;
        currentState = TutorialState.FINISHED;
        Destroy(gameObject);
        if (aimObjects[0])
            Destroy(aimObjects[0]);
        if (aimObjects[1])
            Destroy(aimObjects[1]);
        if (aimObjects[2])
            Destroy(aimObjects[2]);
    }


    IEnumerator Init()
    {
        yield return new WaitForSeconds(0.2f);
        currentState = TutorialState.START;
    }
}
