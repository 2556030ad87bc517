/*
 * Scene-persistent singleton that turns peg hits into flower dust clusters, flies them to the
 * on-screen bar, and keeps the player's dust total. Each hit adds value to the nearest cluster or
 * spawns one, and restarts a short timer. When the timer expires, every cluster is sucked along a
 * curve to the bar. Each cluster's value raises the bar's fill as it arrives, while the per-level
 * total moves the bar marker. The lifetime total lives in UserPrefs, and gains and spends are sent
 * to a server. While offline or signed out, they are kept in the PlayerPrefs "cachedDust" entry
 * and settled later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FlowerDustManager : SweetMonoBehaviour
{
    public const int MAX_TOTALDUST = 5000;
    private const string baseUrl = "slot/";

    private static FlowerDustManager instance;
    public static FlowerDustManager Instance
    {
        get 
        {
            // Creates a new GameObject on first access when none exists; Awake then registers it
            // and keeps it across scene loads.
            return instance ?? (instance = new GameObject("FlowerDustManager").AddComponent<FlowerDustManager>());
        }
    }

    private float accumulatedOnShot;
    private float accumulatedOnLevel;
    private Transform fdBarTransform;
    private FlowerDustBar3DPosition fdBarHandler;
    private UIFilledSprite flowerDustBar;
    private Vector3 baseCamPos;
    public bool FirstDawnOfTheDay = false; 
    private float baseCamFOV;
    private float curTimer;
    private bool isTiming;
    private bool particleEffect = true;

    /// <summary>
    /// Active clusters keyed by the position of the flower that spawned them; the dictionary is
    /// emptied each time dust is sucked to the bar.
    /// </summary>
    private readonly Dictionary<Vector2, FlowerDust> flowerDustInstances = new Dictionary<Vector2, FlowerDust>();
    private readonly List<GameObject> smallParticles = new List<GameObject>();

    
    public float bounceTimerThresh = 0.5f;
    public float maxDustPerLevel = 1000f;
    public float dustModifier = 1;
    public float distThresh = 5f;

    /// <summary>
    /// Value for each peg type; STANDARD's 8 is also the size threshold that FlowerDust.AddValue
    /// uses.
    /// </summary>
    public static float GetDustValue(FlowerDustPeg pegType)
    {
        switch(pegType)
        {
            case FlowerDustPeg.STANDARD:
                return 8f;
            case FlowerDustPeg.SUPER_DUST:
                return 20f;
            case FlowerDustPeg.BLUE:
                return 0f;
            case FlowerDustPeg.EXTRA_ON_DESTROY:
                return 8f;
            default:
                return 0f;
        }
    }

    public int TotalDust
    {
        get
        {
            return UserPrefs.GetInt("FlowerDust", 0);
        }
        set
        {
            UserPrefs.SetInt("FlowerDust", value);
        }
    }

    /// <summary>
    /// Later checks override earlier ones. If CurrentLevel is 3 and the index is 4, this is the
    /// next level: the first play gives 1, any later play 0.5, but because 3 is below 8 the
    /// modifier ends at 2. Replaying an older level sets the singleton's modifier to 0.25.
    /// FirstDawnOfTheDay forces 2.
    /// </summary>
    public void DetermineDustModifier(int currentLevelIndex)
    {
        if(UserPrefs.GetInt("CurrentLevel", 0) == currentLevelIndex - 1)
        {
            if(UserPrefs.GetInt("PlayedCurrentLevel", -1) < 0)
            {
                dustModifier = 1f;
            }
            else
            {
                dustModifier = 0.5f;
            }
            UserPrefs.SetInt("PlayedCurrentLevel", 1);
        }
        else
        {
            FlowerDustManager.Instance.dustModifier = 0.25f;
        }
        
        if(FirstDawnOfTheDay)
        {
            dustModifier = 2;
        }
        
        if(UserPrefs.GetInt("CurrentLevel", 0) < 8 && UserPrefs.GetInt("CurrentLevel", 0) == currentLevelIndex - 1)
        {
            dustModifier = 2;
        }
    }

    public int ChangeTotalDust(int amount)
    {
        // The new total is clamped to 0–5000, so 4990 plus 20 stores 5000 and completes the
        // full-dust achievement.
        int val = Mathf.Clamp(TotalDust + amount, 0, MAX_TOTALDUST);
        if(amount < 0)
        {
            // UseDust takes the absolute value itself, so the negative amount is passed through
            // unchanged.
            UseDust(amount);
        }
        else
        {
            // Cached while offline or not signed in; otherwise the gain is sent to the server.
            AddDustOffline(amount);
            if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
            {
                AddDust(amount);
            }
        }
		// Writes the same key that TotalDust reads, so a later server response in dustConsumed can
		// replace this value.
		UserPrefs.SetInt("FlowerDust", val);
        if(val >= FlowerDustManager.MAX_TOTALDUST)
        {
            AchievementManager.AchievementProgress("AFullDust", 100);
        }

        return val;
    }

    public void Awake()
    {
        // A second instance, for example one found in a newly loaded scene, destroys itself so the
        // first survives.
        if(FlowerDustManager.instance != null && FlowerDustManager.instance != this)
        {
            Destroy(gameObject);
            return;
        }
        FlowerDustManager.instance = this;
        DontDestroyOnLoad(gameObject);

        StartCoroutine(ResetAll());
    }
    
    public void Start()
    {
        GameObject.FindGameObjectWithTag("FDBar");
    }
    
    public void AddDustAtTransform(Transform flower, float val)
    {
        // Converting to Vector2 drops z, so clusters are matched in the x-y plane only.
        Vector2 pos = flower.position;
        accumulatedOnShot += val;
        // Joins the first cluster within distThresh (squared distances are compared, so 5 means 5
        // units). An exact repeat position always matches when distThresh is positive, so Add
        // never sees a duplicate key then.
        foreach(Vector2 v in flowerDustInstances.Keys)
        {
            if((v - pos).sqrMagnitude < distThresh * distThresh)
            {
                flowerDustInstances[v].AddValue(val);
                flowerDustInstances[v].Merge(flower.position);
                return;
            }
        }
        // Spawned one unit toward negative z from the flower; its own emission is stopped first,
        // then ToggleEmission enables it together with its children.
        GameObject flowerDust = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("Flower_Dust"), flower.position + Vector3.back, Quaternion.identity, true);
        flowerDust.particleSystem.Stop(true);
        ToggleEmission(flowerDust.transform, true);
        FlowerDust fd = flowerDust.GetComponent<FlowerDust>();
        fd.AddValue(val);
        flowerDustInstances.Add(pos, fd);
    }
    
    private GameObject AddSmallDustAtTransform(Transform tr)
    {
        GameObject lilDust = CFX_SpawnSystem.GetNextObject(GameLibrary.GetObject("Flower_Dust_Small"), tr.position, Quaternion.identity, true);
        ToggleEmission(lilDust.transform, true);
        return lilDust;
    }
    
    public void PegWasHit()
    {
        // Each hit resets the timer to 0.02 per active cluster, so with 5 clusters and a threshold
        // of 0.5 the suck fires 0.4 seconds after the last hit.
        curTimer = 0 + flowerDustInstances.Count * 0.02f;
        StartCoroutine(TimeToSuck());
    }
    
    IEnumerator TimeToSuck()
    {
        // Only one timer loop runs; later hits just reset curTimer to extend it.
        if(isTiming)
            yield break;
        
        isTiming = true;
        while(curTimer < bounceTimerThresh)
        {
            curTimer += Time.deltaTime;
            yield return null;
        }
        SuckDustToBar();       
        isTiming = false;
    }
    
    public void FlowerDustCall(float val, Transform flower)
    {
        PegWasHit();
        this.AddDustAtTransform(flower, val * dustModifier);
    }

    
    public void SuckDustToBar()
    {
        // The level total is capped at maxDustPerLevel, so with a cap of 1000, a total of 250
        // places the marker a quarter of the way up.
        accumulatedOnLevel = Mathf.Clamp(accumulatedOnLevel + accumulatedOnShot, 0, maxDustPerLevel);
        
        // The marker only moves while the camera's field of view matches the value read at level
        // start.
        if(Camera.main != null && Camera.main.fieldOfView == baseCamFOV)
        {
            fdBarHandler.Reposition(accumulatedOnLevel / maxDustPerLevel);
        }
        accumulatedOnShot = 0;

        if(flowerDustInstances.Values.Count == 0)
        {
            return;
        }

        // Copied to an array before Clear, because the animation coroutine iterates the clusters
        // over later frames.
        FlowerDust[] flowerDusts = flowerDustInstances.Values.ToArray();
        StartCoroutine(SuckingAnimation(flowerDusts));
        
        flowerDustInstances.Clear();
    }
    
    private IEnumerator SuckingAnimation(IEnumerable<FlowerDust> dusts)
    {
		// With the bar already full, clusters fall away instead of flying up, yet each still adds
		// its value when it lands.
		if(fdBarHandler.IsFull() && Mathf.Approximately(flowerDustBar.fillAmount, 1f))
		{
			foreach (FlowerDust fd in dusts)
			{
                StartCoroutine(AnimateWastedFlowerdust(fd));				
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));
			}
			yield break;
		}
        if(Camera.main == null)
        {
            yield break;
        }
        
        // The curve's control point sits 8 units below the bottom of the view at depth 20. Its x
        // is taken 20% of the way from the cluster toward the bar in viewport space, so each path
        // dips down before rising.
        float yPos = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0f, 20)).y - 8;
        foreach(FlowerDust dust in dusts)
        {
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.15f));
			Vector3 vpPos = Vector3.Lerp(Camera.main.WorldToViewportPoint(dust.transform.position), Camera.main.WorldToViewportPoint(fdBarTransform.position), 0.2f);
            float xPos = Camera.main.ViewportToWorldPoint(new Vector3(vpPos.x, vpPos.y, 20)).x;
            Vector3 controlPointPosition = new Vector3(xPos, yPos, 20);
            // Clearing idle ends any merge still moving this cluster.
            dust.idle = false;
            StartCoroutine(AnimateSingleFlowerdustToBar(dust.gameObject, controlPointPosition, fdBarTransform.position, 22f, false));
        }
    }
    
    private IEnumerator AnimateWastedFlowerdust(FlowerDust flowerDust)
    {
        float elapsedTime = 0;
        var startPosition = flowerDust.transform.position;
        var endPosition = startPosition + new Vector3(0, -40, 0);
        while (elapsedTime < 1) 
        {
            float ti = elapsedTime * elapsedTime * (3f - 2f * elapsedTime);
            flowerDust.transform.position = Vector3.Lerp(startPosition, endPosition, ti);
            // Progress grows by 6/40 per second, so the 40-unit smoothstep fall takes about 6.7
            // seconds.
            elapsedTime += Time.deltaTime * 6 / 40;
            yield return null;
        }
        
        FinalizeSingleFlowerdustAnimation(flowerDust.gameObject, false);
    }

    private IEnumerator AnimateSingleFlowerdustToBar(GameObject go, Vector3 controlPoint, Vector3 endPoint, float speed, bool isGUI)
    {
        float t = 0;
        // Speed varies by ±10% so clusters arrive at slightly different times.
        speed = UnityEngine.Random.Range(speed * 0.9f, speed * 1.1f);
        Vector3 start = go.transform.position;
		float approximateDistance = Vector3.Distance(start, controlPoint) + Vector3.Distance(controlPoint, endPoint);
		while (t < 1)
        {
            float time = isGUI ? t : t * t * (3f - 2f * t);
            // Quadratic Bezier through start, control point and end; for non-GUI items, t is
            // smoothstepped so the motion eases in and out.
            Vector3 position = (1 - time) * (1 - time) * start + 2 * time * (1 - time) * controlPoint + time * time * endPoint;
            go.transform.position = position;
            // Progress grows by speed over the control polygon's length, so a 44-unit path at
            // speed 22 takes about 2 seconds.
            t += Time.deltaTime * speed / approximateDistance;
            yield return null;
        }
        
        FinalizeSingleFlowerdustAnimation(go, isGUI);
    }

    private void FinalizeSingleFlowerdustAnimation(GameObject go, bool isGUI)
    {
        ToggleEmission(go.transform, false);
        go.particleSystem.enableEmission = false;
        if(isGUI)
        {
            return;
        }
        if (go == null)
        {
            return;
        }
        FlowerDust flowerDust = go.GetComponent<FlowerDust>();
        if (flowerDust == null)
        {
            return;
        }

        IncreaseDustMeter(flowerDust.flowerDustValue);
    }

    private void IncreaseDustMeter(float flowerDustValue)
    {
        StartCoroutine(ShakeBar());
        // Converts the fill fraction to dust units, adds the value, and converts back. With a cap
        // of 1000, a fill of 0.3 and a value of 16, this gives 0.316. The fraction is not clamped,
        // and 1 or more marks the bar full.
        float fillAmount = (Mathf.Lerp(0, maxDustPerLevel, flowerDustBar.fillAmount) + flowerDustValue) / maxDustPerLevel;
        if(fillAmount >= 1f)
        {
            fdBarHandler.SetFull();
        }
        flowerDustBar.fillAmount = fillAmount;
		// The bar's FlowerDustFX children are switched on at the first increase only; ResetAll
		// does not restore the flag.
		if(particleEffect)
        {
            GameObject go = GameObject.FindGameObjectWithTag("FDBar");
			if(go != null)
			{
				foreach (Transform child in go.transform)
				{
					if(child.name == "FlowerDustFX")
					{
						child.gameObject.SetActive(true);
					}
				}	
			}
			particleEffect = false;
		}
    }
    
    private IEnumerator ShakeBar()
    {
        if(fdBarHandler.IsFull() && flowerDustBar.fillAmount == 1f)
        {
            yield break;
        }
        Transform tr = fdBarHandler.FDBar;
        float t = 0;
        while(t < 0.3f && tr != null)
        {
            t += Time.deltaTime;
            // Jitters the bar by up to one degree on z every frame for 0.3 seconds, then levels
            // it.
            float rot = UnityEngine.Random.Range(-1f, 1f);
            tr.localEulerAngles = new Vector3(0f, 0f, rot);
            yield return null;
        }
        if(tr != null)
        {
            tr.localEulerAngles = Vector3.zero;
        }
    }
    
    public void ToggleEmission(Transform root, bool enable)
    {
        root.particleSystem.enableEmission = enable;
        // Covers the root and its direct children; only the children are also stopped or played,
        // and each needs a ParticleSystem.
        foreach(Transform tx in root)
        {
            tx.particleSystem.enableEmission = enable;
            if(!enable)
            {
                tx.particleSystem.Stop();
            }
            else
            {
                tx.particleSystem.Play();
            }
        }
    }
    
    public int CurrentDust
    {
        get { return Mathf.RoundToInt(accumulatedOnLevel); }
    }
    
    private void ClearParticles()
    {
        foreach(FlowerDust f in flowerDustInstances.Values)
        {
            ToggleEmission(f.transform, false);
        }
        flowerDustInstances.Clear();
        foreach(GameObject go in smallParticles)
        {
            ToggleEmission(go.transform, false);
        }
        smallParticles.Clear();
    }
    
    private IEnumerator ResetAll()
    {
        isTiming = false;
        accumulatedOnShot = 0;
        accumulatedOnLevel = 0;
        
        // Waits one frame so the objects of a newly loaded scene exist before they are looked up.
        yield return null;
        GameObject go = GameObject.Find("FlowerDustBar3DPosition");

        if(go != null)
        {
            fdBarTransform = go.transform;
            fdBarHandler = go.GetComponent<FlowerDustBar3DPosition>();
            flowerDustBar = fdBarHandler.FDBar.GetComponentInChildren<UIFilledSprite>();
            flowerDustBar.fillAmount = 0;
        }
        if(Camera.main != null)
        {
            baseCamFOV = Camera.main.fieldOfView;
        }
    }
    
    public void OnLevelWasLoaded()
    {
        // Stopping all coroutines can cut a timer loop short, which is why ResetAll clears
        // isTiming.
        StopAllCoroutines();
        ClearParticles();
        accumulatedOnLevel = 0;
        StartCoroutine(ResetAll());
    }

    public static void AddDustOffline(int amount)
    {
        if(Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            // Offline gains build up in the cache, capped at 5000.
            int val = PlayerPrefs.GetInt("cachedDust", 0) + amount;
            if(val > MAX_TOTALDUST)
            {
                val = MAX_TOTALDUST;
            }
            PlayerPrefs.SetInt("cachedDust", val);
        }
    }

    public static void UseDustOffline(int amount)
    {
        if(Application.internetReachability == NetworkReachability.NotReachable || !AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            amount = Mathf.Abs(amount);
            // Offline spending can push the cache below zero; UseDust later sends that debt to the
            // server.
            PlayerPrefs.SetInt("cachedDust", PlayerPrefs.GetInt("cachedDust", 0) - amount);
         } 
    }

    public static void UseDust(int amount)
    {
        amount = Mathf.Abs(amount);
		if(Application.internetReachability != NetworkReachability.NotReachable && AdventureFrameworkGrandWizard.Instance.IsAuthenticated)
        {
            
            int cachedDust = PlayerPrefs.GetInt("cachedDust", 0);
            int cachedDustToSub = 0;
            // A positive cache is spent first. With a cache of 30 and a spend of 10, the cache
            // becomes 20 and no request is sent. With a cache of 30 and a spend of 50, the cache
            // becomes 0 and 20 is sent.
            if(cachedDust > 0)
            {
                if(cachedDust >= amount)
                {
                    cachedDust -= amount;
                    PlayerPrefs.SetInt("cachedDust", cachedDust);
                    return;
                }
                else
                {
                    amount -= cachedDust;
                    cachedDust = 0;
                    PlayerPrefs.SetInt("cachedDust", cachedDust);
                }
            }
            else
            {
                // With a cache of -15 and a spend of 10, the request asks for 25; the cache is
                // reset only when the response arrives.
                cachedDustToSub = Mathf.Abs(cachedDust);
            }
			Hashtable content = new Hashtable(2);
			content.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
			content.Add("Amount", amount + cachedDustToSub);
            HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "UseDust/", content);
            request.maximumRetryCount = 2;
            request.Send(dustConsumed, 3000);
        }
        else
        {
            UseDustOffline(amount);
        }
    }

    public static void AddDust(int amount)
    {
        Hashtable content = new Hashtable(2);
        content.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
        content.Add("Amount", amount);
        HTTP.Request request = new HTTP.Request("POST", AdventureFrameworkGrandWizard.Endpoint + baseUrl + "AddDust/", content);
        request.maximumRetryCount = 2;
        request.Send(dustConsumed, 3000);
    }

    /// <summary>
    /// On a response with an Amount the cache is cleared and the local total is taken from it.
    /// </summary>
    private static void dustConsumed(HTTP.Request request)
    {
        if(request.response == null)
            return;
        JSONObject obj = new JSONObject(request.response.Text);
        if(obj["Amount"] == null)
            return;
        PlayerPrefs.SetInt("cachedDust", 0);
        // The server's Amount replaces the local total outright.
        Instance.TotalDust = (int)obj["Amount"].n;
    }
}
