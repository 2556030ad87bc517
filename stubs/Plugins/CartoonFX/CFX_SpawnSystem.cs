// Replaces Cartoon FX's CFX_SpawnSystem: the pool effects are spawned from.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Spawns effects by instantiating them; preloading only records the prefab, so nothing is ever left to load.</summary>
public class CFX_SpawnSystem : MonoBehaviour
{
    static readonly HashSet<GameObject> preloaded = new HashSet<GameObject>();

    public static bool AllObjectsLoaded
    {
        get { return true; }
    }

    /// <summary>Nothing to start early: preloading only records the prefab.</summary>
    public void ForceStart()
    {
    }

    public static GameObject GetNextObject(GameObject sourceObj, Vector3 position, Quaternion rotation, bool activateObject)
    {
        GameObject go = (GameObject)Instantiate(sourceObj, position, rotation);
        go.SetActive(activateObject);
        return go;
    }

    public static void PreloadObject(GameObject sourceObj, int poolSize)
    {
        preloaded.Add(sourceObj);
    }

    public static bool ObjectIsPreloaded(GameObject sourceObj)
    {
        return preloaded.Contains(sourceObj);
    }
}
