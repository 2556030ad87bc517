/*
 * Animates one float property of the material at DisableMaterialIndex, or swaps that material for
 * ReplaceMaterial. After StartCustomValueTween is called, or at Start when AutoStartTween is set,
 * each Update advances tParam by deltaTime and writes a lerped value under the property named
 * TweenValue. When the value reaches TweenTo the tween stops, and the GameObject is deactivated if
 * the tween was not auto-started.
 */
using UnityEngine;

public class TimedEvents : SweetMonoBehaviour {
	public Material ReplaceMaterial;
	public int DisableMaterialIndex;

    public bool AutoStartTween;
	public string TweenValue;
	public float TweenFrom;
	public float TweenTo;
	public float TweenTime;

    private bool shouldTween = false;
    private float currentValue;
    private float tParam;
	
	// Use this for initialization
	void Start () {
        if (AutoStartTween)
        {
            StartCustomValueTween();
        }
    }
	
	// Update is called once per frame
	void Update () {
        if (shouldTween)
        {
            setCustomValue(Time.deltaTime);
        }
	}

    void setCustomValue(float time)
    {
        if (renderer.materials.Length <= DisableMaterialIndex) { return; }
        tParam += time;
        // tParam * TweenTime is the lerp fraction, so TweenTime acts as a rate: a value of 2
        // reaches TweenTo after 0.5 seconds.
        currentValue = Mathf.Lerp(TweenFrom, TweenTo, tParam * TweenTime);
        Material[] sharedMaterials = renderer.materials;
        sharedMaterials[DisableMaterialIndex].SetFloat(TweenValue, currentValue);
        renderer.materials = sharedMaterials;

        // When TweenFrom equals TweenTo neither branch stops the tween.
        if (TweenFrom < TweenTo)
        {
            if (currentValue >= TweenTo)
            {
                shouldTween = false;
            }
        }
        else if (TweenFrom > TweenTo)
        {
            if (currentValue <= TweenTo)
            {
                shouldTween = false;
            }
        }

        if (!shouldTween && !AutoStartTween)
        {
            gameObject.SetActive(false);
        }
    }

    public void StartCustomValueTween()
    {
        shouldTween = true;
    }

	public void DisableMaterial() {
        if (renderer.materials.Length <= DisableMaterialIndex) { return; }
        Material[] sharedMaterials = renderer.materials;
        sharedMaterials[DisableMaterialIndex] = ReplaceMaterial;
        renderer.materials = sharedMaterials;
	}
}
