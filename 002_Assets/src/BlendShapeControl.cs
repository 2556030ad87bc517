using UnityEngine;

/// <summary>
/// Applies the weights of its blend shapes, in order, to the blend shapes of the mesh on this
/// object every frame.
/// </summary>
public class BlendShapeControl : SweetMonoBehaviour
{
    public BlendShapeTarget[] blendShapes;
    public Mesh currentMesh;
    private SkinnedMeshRenderer skin;

    /// <summary>
    /// Finds the renderer and mesh; called for objects that start hidden, before they are shown.
    /// </summary>
    public void Prepare()
    {
        skin = GetComponent<SkinnedMeshRenderer>();
        MeshFilter filter = GetComponent<MeshFilter>();
        if (filter != null)
        {
            currentMesh = filter.mesh;
        }
    }

    private void Awake()
    {
        Prepare();
    }

    private void LateUpdate()
    {
        if (skin == null)
        {
            return;
        }
        // The renderer takes weights from 0 to 100.
        for (int i = 0; i < blendShapes.Length; i++)
        {
            skin.SetBlendShapeWeight(i, blendShapes[i].weight * 100f);
        }
    }
}
