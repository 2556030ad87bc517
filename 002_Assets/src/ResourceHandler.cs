using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// defines a class that acts like a Resources class but uses local asset bundles instead of the build in Resources class
/// </summary>
public class ResourceHandler : MonoBehaviour
{
    #region Varibles

    private static Dictionary<string, AssetBundle> Bundles;
    private static AssetBundle BaseResources;
    public List<string> AssetBundleNames;
    private static ResourceHandler instance;
    public static bool IsLoading;
    public static float progress;
    #endregion
    #region Unity Methods

    IEnumerator  Start()
    {
        yield break;
    }
    #endregion
    #region Functions
   
    /// <summary>
    /// Requires a prefab named "ResourceHandler" in a Resources folder. Each call creates another
    /// copy and overwrites instance.
    /// </summary>
    public static void Init()
    {
        instance = ((GameObject)Instantiate(Resources.Load("ResourceHandler"))).GetComponent<ResourceHandler>();
    }
    /// <summary>
    /// Forwards straight to Resources.Load, which returns null for a missing path.
    /// </summary>
    public static Object Load(string path)
    {
        return Resources.Load(path);
    }
    #endregion
}
