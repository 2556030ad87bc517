/*
 * Highlights chosen objects by drawing them through a second camera over a grey backdrop.
 * CreateMask clones a camera, makes it clear depth only and render just "MaskLayer" (plus any
 * optional layers), and moves the renderers of each masked object onto that layer. Init then adds
 * a large backdrop quad that fades in. ReleaseMask puts the renderers back on one named layer,
 * disables MaskedObject components, fades the backdrop out and destroys the clone. While enabled,
 * MaskedObject reapplies MaskLayer every frame, and Maskable raises the render queue of its
 * renderers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Maskable : SweetMonoBehaviour
{
    void Start()
    {
        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>(true);

        // Fool Unity into properly sorting the model in front
        foreach (Renderer r in renderers)
        {
            // A queue of 2002 draws after Unity's default geometry queue of 2000. Reading
            // r.material gives each renderer its own material instance.
            r.material.renderQueue = 2002;
        }
    }
}

public class MaskedObject : SweetMonoBehaviour
{
    bool isEnabled = false;
    int layerMask;

    void Start()
    {
        layerMask = LayerMask.NameToLayer("MaskLayer");
    }

    void Update()
    {
        if (!isEnabled) return;

        // Repeated every frame, so renderers added after masking are also moved to MaskLayer.
        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers)
        {
            r.gameObject.layer = layerMask;
        }
    }

    public void Enable()
    {
        isEnabled = true;
    }

    public void Disable()
    {
        isEnabled = false;
    }
}

public class MaskingHelper : SweetMonoBehaviour
{
    public List<GameObject> MaskedObjects;
    public string OriginalLayer;

    public static MaskingHelper CreateMask(Camera originalCamera, List<GameObject> maskedObjects, string originalLayer, string[] optionalLayers = null)
    {
        // By default the clone renders 0.2 depth above the original camera, so it draws after it.
        return CreateMask(originalCamera, maskedObjects, originalLayer, originalCamera.depth + 0.2f, optionalLayers);
    }

    public static MaskingHelper CreateMask(Camera originalCamera, List<GameObject> maskedObjects, string originalLayer, float depth, string[] optionalLayers = null) {
        GameObject camHelperObj = Instantiate(originalCamera.gameObject) as GameObject;
        // Untagged so that the clone is not taken for the MainCamera by Camera.main.
        camHelperObj.tag = "Untagged";
        var camHelper = camHelperObj.GetComponent<Camera>();
        MaskingHelper helperScript = camHelperObj.AddComponent<MaskingHelper>();
        camHelper.depth = depth;
        // Clearing only depth keeps the original camera's image underneath the highlighted
        // objects.
        camHelper.clearFlags = CameraClearFlags.Depth;
        
        // With no optional layers the mask is just the MaskLayer bit; otherwise it covers
        // MaskLayer plus the named layers.
        var culling = optionalLayers == null ? 1 << LayerMask.NameToLayer("MaskLayer") : LayerMask.GetMask(new List<string>(optionalLayers) { "MaskLayer" }.ToArray());
        camHelper.cullingMask = culling;

        var maskLayer = LayerMask.NameToLayer("MaskLayer");
		foreach (GameObject go in maskedObjects){
            SetLayer(go, maskLayer);
			MaskedObject maskedObject = go.GetComponent<MaskedObject>();
        	if (maskedObject)
        	{
        		maskedObject.Enable();
        	}
		}

        //Pass the objects and the layer to reset to later
        helperScript.Init(maskedObjects, originalLayer);
        
        return helperScript;
    }

    /// <summary>
    /// Only GameObjects that carry a Renderer change layer; a parent without one keeps its layer.
    /// Null or destroyed objects are skipped.
    /// </summary>
    static void SetLayer(GameObject go, int layer) {
        if (!go) return;

        var renderers = go.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in renderers) r.gameObject.layer = layer;
    }

    public static void ReleaseAll()
    {
        // Releases every MaskingHelper currently in the scene.
        MaskingHelper[] maskingHelpers = FindObjectsOfType<MaskingHelper>();
        foreach (var m in maskingHelpers)
        {
            m.ReleaseMask();
        }
    }

    public void Init(List<GameObject> maskedObjects, string originalLayer)
    {
        MaskedObjects = maskedObjects;
        OriginalLayer = originalLayer;

        //Create a backdrop
        GameObject backdrop = GameObject.CreatePrimitive(PrimitiveType.Quad);
        // The quad sits 100 units ahead of the camera, faces the same way, is scaled to 1000 and
        // is parented to the camera. It is on MaskLayer, so only the clone draws it behind the
        // highlighted objects.
        backdrop.transform.position = transform.position + transform.forward * 100;
        backdrop.transform.forward = transform.forward;
        backdrop.transform.localScale = Vector3.one * 1000;
        backdrop.transform.parent = transform;

        backdrop.renderer.material = (Material)Resources.Load("MaskGreyMaterial");
        
        backdrop.layer = LayerMask.NameToLayer("MaskLayer");

        backdrop.AddComponent<Maskable>();

        StartCoroutine(LerpAlpha(backdrop.renderer.material));
    }
    
    /// <summary>
    /// Showing fades from 0 to the material's own alpha, and hiding fades from the current alpha to
    /// 0. At a rate of 5, the fade takes about 0.2 s.
    /// </summary>
    IEnumerator LerpAlpha(Material m, bool show = true){
        float toAlpha;
        float fromAlpha;
        
        if(show){
            toAlpha = m.color.a;
            fromAlpha = 0;
        }else{
            toAlpha = 0;
            fromAlpha = m.color.a;
        }

        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime * 5;
            m.color = new Color(m.color.r, m.color.g, m.color.b, Mathf.Lerp(fromAlpha, toAlpha, t));
            yield return null;
        }
    }

    public void ReleaseMask()
    {
        //Reset layers
        int originalLayer = LayerMask.NameToLayer(OriginalLayer);

        //Reset all UI layers
        foreach (var obj in MaskedObjects)
        {
            if (!obj) continue;
            SetLayer(obj, originalLayer);
			MaskedObject maskedObject = obj.GetComponent<MaskedObject>();
            if (maskedObject)
            {
                maskedObject.Disable();
            }
        }

        StartCoroutine(Destroy());
	}

    IEnumerator Destroy()
    {
        Material m = GetComponentInChildren<Maskable>().renderer.material;

        if (m)
        {
            // The fade-out is awaited before the camera clone and its backdrop are destroyed.
            yield return StartCoroutine(LerpAlpha(m, false));
        }
        
        Destroy(gameObject);
    }
}
