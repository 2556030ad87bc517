/*
 * Base behaviour that stops its coroutines when the application quits.
 */
using UnityEngine;
using Assets.Cysavan.AdventureFramework;

public class SweetMonoBehaviour : MonoBehaviour
{

    public void OnApplicationQuit()
    {
        StopAllCoroutines();
    }

}
