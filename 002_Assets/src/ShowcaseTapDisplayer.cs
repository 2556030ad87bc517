/*
 * Shows a tap marker that follows the pointer, kept as a single instance that survives scene
 * loads. Fire1 down places the marker and plays a pop animation; holding drags it smoothly after
 * the pointer; release hides it once the animation ends, unless the button is held again by then.
 */
using System.Collections;
using UnityEngine;

public class ShowcaseTapDisplayer : SweetMonoBehaviour
{
    public static ShowcaseTapDisplayer Instance;

    public GameObject dragger;
    public Vector3 baseSize;
    public Camera cam;
    bool isAnimating = false;

    void Start()
    {
        // A later copy, for example from reloading the scene, destroys itself so only the first
        // instance remains.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        dragger.SetActive(false);
        // Captured before any animation changes the scale, so it stays the rest size.
        baseSize = dragger.transform.localScale;
    }

    void Update()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            dragger.SetActive(true);
            dragger.transform.position = cam.ScreenToWorldPoint(Input.mousePosition);

            StartCoroutine(TapAnimation());
        }
        if (Input.GetButton("Fire1"))
        {

            // Interpolating with a factor of deltaTime times 16 makes the marker trail the pointer
            // instead of snapping to it.
            dragger.transform.position = Vector3.Lerp(dragger.transform.position, cam.ScreenToWorldPoint(Input.mousePosition), Time.deltaTime * 16);
        }

        if (Input.GetButtonUp("Fire1"))
        {
            StartCoroutine(DisableWhenFinished());
        }
    }

    IEnumerator DisableWhenFinished()
    {
        while (isAnimating) { yield return null; }
        // Checks the button again so a new press during the animation keeps the marker visible.
        if (!Input.GetButton("Fire1")) { dragger.SetActive(false); }
    }

    IEnumerator TapAnimation()
    {
        isAnimating = true;
        float t = 0;
        while (t < 1)
        {
            // Grows from zero to three times base size in about 1/17 s, then the second loop
            // shrinks it back to base in about 0.1 s.
            dragger.transform.localScale = Vector3.Lerp(Vector3.zero, baseSize * 3, t);
            t += Time.deltaTime * 17;
            yield return null;
        }
        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 10;
            yield return null;
            dragger.transform.localScale = Vector3.Lerp(baseSize * 3, baseSize, t);
        }
        isAnimating = false;
    }
}
