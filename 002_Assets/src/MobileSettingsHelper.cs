/*
 * On start, when MaxMaterialsMobile is zero or more and the current platform's flag is set, trims
 * the renderer's materials to the first MaxMaterialsMobile entries. shouldRun checks iPhone,
 * Windows web player, Android and the editor against the IOS, Web, Android and Editor flags.
 */
using UnityEngine;

public class MobileSettingsHelper : SweetMonoBehaviour {
	public bool IOS;
	public bool Android;
	public bool Web;
	public bool Editor;
    public int MaxMaterialsMobile = -1;
	
	// Use this for initialization
	void Start () {
        if (MaxMaterialsMobile >= 0)
        {
            DisableMaterials();
        }
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void DisableMaterials() {
		if(shouldRun())
		{
			// With fewer materials than slots, the extra slots stay null: 3 slots and 2 materials
			// leaves one null entry.
			Material[] sharedMaterials = new Material[MaxMaterialsMobile];
            int i = 0;
            foreach (var mat in renderer.materials)
            {
                if (i >= MaxMaterialsMobile) { break; }
                sharedMaterials[i] = mat;
                i++;
            }
            renderer.materials = sharedMaterials;
		}
	}
	
	private bool shouldRun()
	{
		bool useMobilSettings = false;
		if((Application.platform == RuntimePlatform.IPhonePlayer || useMobilSettings) && IOS)
		{
			return true;
		}
		else if(Application.platform == RuntimePlatform.WindowsWebPlayer && Application.platform == RuntimePlatform.WindowsWebPlayer && Web)
		{
			return true;
		}
		else if(Application.platform == RuntimePlatform.Android && Android)
		{
			return true;
		}
		else if(Application.isEditor && Editor)
		{
			return true;
		}
		
		return false;
	}
}
