// Replaces NGUI's NGUITools: helpers on the object tree.
using UnityEngine;

/// <summary>Adds children and switches objects on and off.</summary>
public static class NGUITools
{
    /// <summary>Instantiates prefab under parent, on parent's layer, with its local transform reset.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static void SetActive(GameObject go, bool state)
    {
        go.SetActive(state);
    }
}
