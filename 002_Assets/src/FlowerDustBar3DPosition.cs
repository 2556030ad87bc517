/*
 * Places this marker in the main camera's world at the height where the flower dust bar appears
 * through its own camera. It uses points at 95% of the bar renderer's half-height above and below
 * its centre, converted to screen space and back at a fixed depth.
 */
using UnityEngine;

public class FlowerDustBar3DPosition : SweetMonoBehaviour 
{
    public float distance = 30;
    public Camera FDCamera;
    public Renderer FDBarRenderer;
    public Transform FDBar;
    private Vector3 lowestPos;
    private Vector3 highestPos;
    public ParticleSystem fullParticles;
    private bool isFull;
    
    
    void Start () 
    {
        lowestPos = FDCamera.WorldToScreenPoint(FDBarRenderer.bounds.center + Vector3.down * (FDBarRenderer.bounds.extents.y * 0.95f));
        lowestPos.z = distance;
        highestPos = FDCamera.WorldToScreenPoint(FDBarRenderer.bounds.center + Vector3.up * (FDBarRenderer.bounds.extents.y * 0.95f));
        highestPos.z = distance;
        Vector3 bottom =  Camera.main.ScreenToWorldPoint(lowestPos);
        transform.position = bottom;
    }
    public void Reposition(float lerp)
    {
        lowestPos = FDCamera.WorldToScreenPoint(FDBarRenderer.bounds.center + Vector3.down * (FDBarRenderer.bounds.extents.y * 0.95f));
        lowestPos.z = distance;
        highestPos = FDCamera.WorldToScreenPoint(FDBarRenderer.bounds.center + Vector3.up * (FDBarRenderer.bounds.extents.y * 0.95f));
        highestPos.z = distance;
        // A lerp of 0 is the bottom point and 1 the top, so a level at half its dust cap puts the
        // marker midway.
        Vector3 screenPos = Vector3.Lerp(lowestPos, highestPos, lerp);
        screenPos = Camera.main.ScreenToWorldPoint(screenPos);
        transform.position = screenPos;
    }

    public Vector3 GetSplashPosition()
    {
        // Maps the marker back through the main camera's viewport onto the bar camera, at the
        // bar's depth.
        Vector3 pos = Camera.main.WorldToViewportPoint(transform.position);
        pos.z = FDBar.position.z;
        return FDCamera.ViewportToWorldPoint(pos);
    }

    public void SetFull()
    {
        if(isFull)
        {
            return;
        }
        isFull = true;
        fullParticles.Play(true);
    }

    public bool IsFull()
    {
        return isFull;
    }
}
