// Replaces Cartoon FX's CFX_AutoDestructShuriken.
using System;
using UnityEngine;

/// <summary>Destroys its object once its particle system (with its children's when withChildren) is no longer alive.</summary>
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool withChildren = true;

    void Update()
    {
        ParticleSystem[] systems = withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { particleSystem };
        if (!Array.Exists(systems, system => system.IsAlive()))
        {
            Destroy(gameObject);
        }
    }
}
