/*
 * Fades in a world's detail mesh and keeps it turned toward the main camera. Awake schedules a
 * check of whether the owning World is already in high detail. Start reads that flag once on entry
 * and skips the fade when it is set, when the world lies past the world limit, or when the
 * material has no tint colour.
 */
using System.Collections;
using UnityEngine;

public class WorldLOD : SweetMonoBehaviour
{
    private bool middleStart = false;

    private void Awake()
    {
        // CheckIfMiddle runs 0.05 seconds after Awake; Start sees middleStart as true only if that
        // check has already run.
        Invoke("CheckIfMiddle", 0.05f);
    }

    private void CheckIfMiddle()
    {
        if (transform.root.GetComponent<World>().HiRes.activeInHierarchy)
        {
            middleStart = true;
        }
    }

    private IEnumerator Start()
    {
        if (middleStart)
        {
            yield break;
        }

        if (transform.root.GetComponent<World>().LevelIndex > WorldContainer.MAX_WORLD)
        {
            yield break;
        }

        if (!renderer.material.HasProperty("_TintColor"))
        {
            yield break;
        }

        Color targetColor = renderer.material.GetColor("_TintColor");
        Color startColor = targetColor;
        // The fade runs from fully transparent up to the material's own tint.
        startColor.a = 0f;
        float t = 0f;

        while (t < 1f)
        {
            renderer.material.SetColor ("_TintColor",Color.Lerp(startColor, targetColor, t));
            // t grows by four times the frame time, so the fade lasts about a quarter of a second.
            t += Time.deltaTime * 4f;
            yield return null;
        }
    }

    void Update()
    {
        // Each frame, the forward axis turns toward the camera-to-object direction by a fraction
        // of five times the frame time.
        transform.forward = Vector3.Lerp (transform.forward, (transform.position - Camera.main.transform.position).normalized, Time.deltaTime * 5f);
    }

    void OnBecameVisible()
    {
        // On becoming visible, the forward axis is set straight to the camera-to-object direction,
        // skipping the gradual turn.
        transform.forward = (transform.position - Camera.main.transform.position).normalized;
    }
}
