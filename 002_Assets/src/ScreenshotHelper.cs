/*
 * Takes a selfie of the avatar and posts it to Facebook. TakeHiResShot stops the avatar spinning,
 * turns it toward this camera, plays Idle2 and hides the listed objects; 0.95 seconds later
 * CaptureScreenshot renders the camera into an off-screen texture at resWidth by resHeight,
 * encodes it as PNG and passes it to FacebookWrapper.PostPhoto, then restores the spin and the
 * hidden objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ScreenshotHelper : SweetMonoBehaviour
{

    #region VARIABLES & FIELDS
    public Avatar mainAvatar;
    public GameObject[] disableObjects;

    private bool takeHiResShot;
    private int antiAliasing;

    /// <summary>
    /// Capture size in pixels.
    /// </summary>
    public int resWidth = 1024;
    public int resHeight = 768;
    #endregion

    #region METHODS

    /// <summary>
    /// Builds a timestamped path under the data folder; for 1024 by 768 the file is named
    /// screen_1024x768_ followed by the local time.
    /// </summary>
    public static string ScreenShotName(int width, int height)
    {
        return string.Format("{0}/screenshots/screen_{1}x{2}_{3}.png",
                             Application.dataPath,
                             width, height,
                             System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    public void TakeHiResShot()
    {
        if (Screen.width < resWidth || Screen.height == resHeight)
        {
            resWidth = Screen.width;
            resHeight = Screen.height;
        }

        // Need to move the avatar system to point at the middle of the item
        mainAvatar.allowSpin = false;
        // Uses the camera's x and z with the avatar's own height, so the avatar turns only about
        // its vertical axis.
        Vector3 lookAt = new Vector3(transform.position.x, mainAvatar.transform.position.y, transform.position.z);
        mainAvatar.transform.LookAt(lookAt);
        mainAvatar.SetupAnimators();
        mainAvatar.SetAnimation("Idle2", false, true);

        foreach (GameObject g in disableObjects)
        {
            g.SetActive(false);
        }

        // Invoke finds the method by name, so renaming DelayedScreenshot needs this string changed
        // too.
        Invoke("DelayedScreenshot", 0.95f);
    }

    private void DelayedScreenshot()
    {
        takeHiResShot = true;
        StartCoroutine(CaptureScreenshot());
    }

    private IEnumerator CaptureScreenshot()
    {
        // We should only read the screen buffer after rendering is complete
        yield return new WaitForEndOfFrame();

        // Set by DelayedScreenshot and cleared after the post, so each TakeHiResShot produces one
        // capture.
        if (takeHiResShot)
        {
            // Renders into a temporary texture with a 16-bit depth buffer and reads it back, then
            // detaches and releases it before encoding.
            RenderTexture rt = RenderTexture.GetTemporary(resWidth, resHeight, 16);
            camera.targetTexture = rt;
            Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            camera.Render();
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
            camera.targetTexture = null;
            camera.ResetAspect();
            RenderTexture.active = null;

            RenderTexture.ReleaseTemporary(rt);

            byte[] bytes = screenShot.EncodeToPNG();
            MetricsManager.SocialSelfie();
            // No custom callback is passed, so the result goes to FacebookWrapper's default
            // Callback.
            FacebookWrapper.PostPhoto(bytes, "Flowerpop Adventures", "This is me in Flowerpop Adventures! #selfie");
            takeHiResShot = false;
            mainAvatar.allowSpin = true;

            foreach (GameObject g in disableObjects)
            {
                g.SetActive(true);
            }
        }
    }
    #endregion
}
