/*
 * Drives one slot-machine reel: a spinner that grows in and spins with a repeating sound, then
 * shrinks, splashes and reveals a prize icon from a map of outcome number to icon object. Start
 * must run before Spin, because it records the spinner's full scale and collapses it to zero.
 * SetupReel or AddIconToReel fill the map, Spin starts the spinner, SetIcon stops it and shows
 * icon i, and HideIcon tweens that icon away. The revealed icon stays in activeObject and keeps
 * turning until it is hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MachineReel : SweetMonoBehaviour {


    public GameObject bodyIcon;
    public GameObject headIcon;
    public GameObject boostIcon;
    public GameObject dustIcon;
    public GameObject spinner;
    public GameObject winEffect;
    public Animation spinnerAnimation;
    public ParticleSystem splashEffect;
    public Vector3 spinnerSize;
    /// <summary>
    /// Update rotates this at 300 degrees per second about z whenever it is non-null; hiding
    /// deactivates it but does not clear it.
    /// </summary>
    public GameObject activeObject { get; set; }

    /// <summary>
    /// Keys are the outcome numbers passed to SetupReel; Dictionary.Add throws ArgumentException if
    /// two of them are equal.
    /// </summary>
    Dictionary<int, GameObject> reelSet = new Dictionary<int, GameObject>();

    void Start()
    {
        spinnerSize = spinner.transform.localScale;
        spinner.transform.localScale = Vector3.zero;
        
    }

    void Update()
    {
        if (activeObject != null)
        {
            activeObject.transform.Rotate(Vector3.forward,300 * Time.deltaTime);
        }
    }

	public void SetupReel(int body, int head, int boost, int dust, int miss)
    {
        
        // Clearing first lets SetupReel be called again without colliding with keys from the
        // previous setup.
        reelSet.Clear();
        reelSet.Add(body, bodyIcon);
        reelSet.Add(head, headIcon);
        reelSet.Add(boost, boostIcon);
        reelSet.Add(dust, dustIcon);
    }

    public void Spin(float delay)
    {
        StartCoroutine(EnableSpinningAnimation(delay));
    }

    System.Collections.IEnumerator EnableSpinningAnimation(float delay)
    {               
        // A random start point, plus a reversed direction half the time, keeps several reels from
        // spinning in step.
        this.spinnerAnimation["Take 001"].time = UnityEngine.Random.Range(0, this.spinnerAnimation["Take 001"].length);
        if (UnityEngine.Random.value > 0.5) {
            this.spinnerAnimation["Take 001"].speed = -this.spinnerAnimation["Take 001"].speed;
        }

        yield return new WaitForSeconds(delay);
        InvokeRepeating("PlaySpinnerSound", 0.07f, 0.06f);
        var t = 0f;
        while (t < 1)
        {
            this.spinner.transform.localScale = Vector3.Lerp(this.spinner.transform.localScale, spinnerSize, t);
            // Dividing by 0.4 makes t reach 1 after 0.4 seconds; lerping from the current scale
            // makes the growth fast at first and slow near the end.
            t += Time.deltaTime/0.4f;
            yield return null;
        }
    }

    void PlaySpinnerSound()
    {
        AudioManager.Instance.PlaySoundPitched("Spin Sound", UnityEngine.Random.Range(0.95f,1.2f));
    }

    System.Collections.IEnumerator DisableSpinningAnimation()
    {
        var t = 0f;
        CancelInvoke("PlaySpinnerSound");
        // t reaches 0.8 after about 0.24 seconds, and the scale is then set exactly to zero.
        while (t < 0.8f)
        {
            t += Time.deltaTime / 0.3f;
            spinner.transform.localScale = Vector3.Lerp(spinner.transform.localScale, Vector3.zero, t);
            yield return null;
        }
        spinner.transform.localScale = Vector3.zero;
        splashEffect.Play();
        AudioManager.Instance.PlaySoundPitched("Stop spinner", UnityEngine.Random.Range(0.9f, 1.1f));

    }

    public void AddIconToReel(int index, GameObject icon)
    {
        // The first icon registered for an index is kept and later ones are ignored, unlike
        // SetupReel.
        if (reelSet.ContainsKey(index))
            return;

        reelSet.Add(index, icon);
    }

    public void SetIcon(int i, float delay)
    {
        StartCoroutine(showIcon(i,delay));
    }

    public System.Collections.IEnumerator showIcon(int i, float delay)
    {
        
        // The extra 1.4 seconds gives every reel a minimum spin; the icon appears only after the
        // shrink coroutine finishes.
        yield return new WaitForSeconds(delay + 1.4f);
        yield return StartCoroutine(DisableSpinningAnimation());
        // An index missing from reelSet throws KeyNotFoundException here.
        activeObject = reelSet[i];
        activeObject.transform.localEulerAngles += Vector3.forward*UnityEngine.Random.Range(0f,360f);
        activeObject.SetActive(true);
        TweenScale ts = TweenScale.Begin(activeObject, 0.15f, Vector3.one);
        ts.method = UITweener.Method.BounceIn;
        ts.from = Vector3.zero;
        
    }

    public void HideIcon()
    {
        if (activeObject != null)
        {
            TweenScale ts = TweenScale.Begin(this.activeObject, UnityEngine.Random.Range(0.3f, 0.5f), Vector3.zero);
            ts.from = Vector3.one;
            // When the tween ends it calls hideActiveObject by name on this GameObject, which
            // deactivates the icon.
            ts.eventReceiver = gameObject;
            ts.callWhenFinished = "hideActiveObject";
            ts.method = UITweener.Method.EaseIn;

            this.winEffect.SetActive(false);
        }
    }

    public void ShowWinEffect()
    {        
        this.winEffect.SetActive(true);
    }

    void hideActiveObject()
    {
        if (activeObject != null && activeObject.activeSelf)
        {
            activeObject.SetActive(false);            
        }
    }
   
}
