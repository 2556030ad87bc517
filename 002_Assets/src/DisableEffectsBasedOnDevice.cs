/*
 * Holds a serializable list of GenerationDisabler groups, each listing MonoBehaviours, and
 * iterates over the groups once in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DisableEffectsBasedOnDevice : SweetMonoBehaviour
{
    public List<GenerationDisabler> generations;
    private void Start()
    {
        foreach(GenerationDisabler generation in generations){
        }
    }
}

[System.Serializable]
public class GenerationDisabler{
    public List<MonoBehaviour> effectsToDisable;
}
