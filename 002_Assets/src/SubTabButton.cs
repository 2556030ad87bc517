/*
 * When clicked, asks the ShopGUI found under the root to scroll to the highest entry of this
 * button's category.
 */
using UnityEngine;

public class SubTabButton : SweetMonoBehaviour
{
    public ShopItemCategory category;
    
    private ShopGUI gui;
    
    private void Start()
    {
        this.gui = base.transform.root.GetComponentInChildren<ShopGUI>();
    }
    
    private void OnClick()
    {
        this.gui.ScrollToHighestOfCategory(this.category);
    }
}
