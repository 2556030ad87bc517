/*
 * Loads the en-us text resources into TextResource on Awake so localized strings can be looked up.
 */
using Assets.Cysavan.AdventureFramework.i18n;
using UnityEngine;

namespace Assets.Cysavan.Flowerpop.GUI.Help
{
    public class HelpMenuDev : SweetMonoBehaviour
    {
        private void Awake()
        {
            TextResource.Init(new ResourceLoader().LoadTextResource("en-us"));
        }
    }
}
