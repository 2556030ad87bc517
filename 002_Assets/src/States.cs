/*
 * Peg damage visuals behind IPegStateHandler, where each handler turns the remaining health passed
 * to UpdateState into a visual state. The animation handler attaches a helper that scrubs a frozen
 * clip forward to the fraction of health lost. The blend handler reuses or attaches a helper that
 * steps through a chain of blend-shape meshes. The discrete handler shows one object per health
 * value, and the null handler ignores updates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#region State Handlers

public class AnimationStateHandler : IPegStateHandler
{
    private AnimationStateHelper animationStateHelper;

    public AnimationStateHandler(Animation pegAnimation, int initialHealth)
    {
        animationStateHelper  = pegAnimation.gameObject.AddComponent<AnimationStateHelper>();
        animationStateHelper.InitialHealth = initialHealth;
        animationStateHelper.PegAnimation = pegAnimation;
        animationStateHelper.Init();
    }

    public void UpdateState(int health)
    {
        animationStateHelper.UpdateState(health);
    }
}

public class BlendStateHandler : IPegStateHandler
{
    private readonly BlendStateHelper bsh;

    public BlendStateHandler(GameObject[] shapes, int initialHealth)
    {
        // The helper lives on the parent of the first shape, so handlers sharing that parent reuse
        // one helper.
        bsh = shapes[0].transform.parent.gameObject.GetComponent<BlendStateHelper>() ?? shapes[0].transform.parent.gameObject.AddComponent<BlendStateHelper>();
        bsh.InitialHealth = initialHealth;
        bsh.Shapes = shapes;
        bsh.Init();
    }

    public void UpdateState(int health)
    {        
        bsh.UpdateHealth(health);
    }
}

public class DiscreteStateHandler : IPegStateHandler
{
    private readonly GameObject[] hitStates;
    private int lastActiveState;

    public DiscreteStateHandler(GameObject[] hitStates)
    {
        this.hitStates = hitStates;
        // Entries are indexed by health, and the last one is assumed shown at start, so the first
        // accepted update hides it.
        lastActiveState = hitStates.Length - 1;
    }

    public void UpdateState(int health)
    {
        // Health values past the array, or slots left null, leave the current object showing.
        if (health >= hitStates.Length) return;
        if (hitStates[health] == null) return;


        hitStates[lastActiveState].SetActive(false);

        lastActiveState = health;
        hitStates[lastActiveState].SetActive(true);
    }
}

public class NullPegStateHandler : IPegStateHandler
{
    public void UpdateState(int health)
    {
    }
}

public class BlendStateHelper : SweetMonoBehaviour
{
    public GameObject[] Shapes;
    public int InitialHealth;
    public BlendShapeControl BsControl;
    public AnimationCurve BlendCurve;

    private float deltaLength;
    private int deltaPositions;
    private int curDeltaPosition;
    private float nextDeltaPositionAt;
    private float lerp;
    private float lerpTarget;
    private float lerpSpeed;
    private bool isLerping;

    public void UpdateHealth(int health)
    {
        // NormalizeHealth gives the damage fraction 1 - health/InitialHealth, so health 1 of 4
        // yields 0.75, which BlendCurve then maps to a blend target.
        float newTarget = BlendCurve.Evaluate(NormalizeHealth(health));
        
        lerpTarget = newTarget;
        // Speed is three times the remaining gap, so the blend covers it in about a third of a
        // second; a target below the current value never moves it back.
        lerpSpeed = (lerpTarget - lerp)*3;
        if (gameObject.activeSelf)
        {
            // If a blend loop is already running, the new coroutine exits, and the running loop
            // picks up the new lerpTarget and lerpSpeed on its next frame.
            StartCoroutine(BlendLerp());
        }

        
    }

    private float NormalizeHealth(int health)
    {
        float zeroOne = (float)health / (float)InitialHealth;
        zeroOne -= 1;
        zeroOne /= -1;
        return zeroOne;
    }


    public void Init()
    {
        if (BlendCurve == null)
        {
            BlendCurve = AnimationCurve.Linear(0, 0, 1, 1);
        }
        
        // With n shapes there are n-1 segments of width deltaLength; three shapes give two
        // segments of 0.5.
        deltaPositions = Shapes.Length - 1;                
        deltaLength =  1.0f / deltaPositions;
        nextDeltaPositionAt = deltaLength;
        for (int i = 1; i < Shapes.Length-1; i++)
        {
            Shapes[i].GetComponent<BlendShapeControl>().Prepare();
        }        
        BsControl = Shapes[0].GetComponent<BlendShapeControl>();        
    }

    private void OnDisable()
    {
        // Deactivation stops the blend loop, so let the next UpdateHealth start a new one.
        isLerping = false;
    }

    private IEnumerator BlendLerp()
    {
        if (isLerping)
        {
            yield break;
        }
        isLerping = true;
        while (lerp < lerpTarget )
        {            
            lerp = Mathf.Clamp(lerp + Time.deltaTime * lerpSpeed, 0, Mathf.Min(nextDeltaPositionAt + 1.0f / deltaPositions, lerpTarget));
                        
            // Switching stops before the last shape: with three shapes the loop moves from shape 0
            // to shape 1 when lerp reaches 0.5 and never activates shape 2.
            if (lerp >= nextDeltaPositionAt && curDeltaPosition + 1 < Shapes.Length -1)
            {
                nextDeltaPositionAt = nextDeltaPositionAt + 1.0f / deltaPositions;
                Shapes[curDeltaPosition].SetActive(false);
                curDeltaPosition++;
                Shapes[curDeltaPosition].SetActive(true);                
                BsControl = Shapes[curDeltaPosition].GetComponent<BlendShapeControl>();
            }            

            // deltaLerp is the position inside the current segment: with segments of 0.5, a lerp
            // of 0.25 on shape 0 gives 0.5, and a lerp of 0.5 just after switching to shape 1
            // gives 0.
            float deltaLerp = (lerp - deltaLength * curDeltaPosition) / (nextDeltaPositionAt - deltaLength * curDeltaPosition);

            BsControl.blendShapes[0].weight = deltaLerp;
            if (BsControl.currentMesh != null)
            {
                BsControl.currentMesh.RecalculateNormals();
            }            
            
            yield return null;
        }
        isLerping = false;
    }
}

public class AnimationStateHelper : SweetMonoBehaviour
{
    [HideInInspector]
    public Animation PegAnimation { get; set; }
    [HideInInspector]
    public int InitialHealth;

    private float nextEventTime;

    public void UpdateState(int health)
    {
        if (InitialHealth == 0) return;
        // The clip plays up to the fraction of health lost, so InitialHealth 4 and health 1 stop
        // it at 0.75 of its length.
        nextEventTime = 1 - (float)health / (float)InitialHealth;

        PegAnimation[PegAnimation.clip.name].speed = 1;
    }

    public void Init()
    {
        PegAnimation.wrapMode = WrapMode.ClampForever;
        PegAnimation.Play();

        // The clip starts frozen at time zero until the first UpdateState.
        PegAnimation[PegAnimation.clip.name].speed = 0;
    }

    public void Update()
    {
        // Once playback passes the stop point, the clip is frozen and snapped exactly onto it.
        if (PegAnimation[PegAnimation.clip.name].normalizedTime > nextEventTime)
        {
            PegAnimation[PegAnimation.clip.name].speed = 0;
            PegAnimation[PegAnimation.clip.name].normalizedTime = nextEventTime;
        }
    }
}
#endregion
