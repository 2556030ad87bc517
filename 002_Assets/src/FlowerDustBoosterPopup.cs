/*
 * Button handlers for three flower dust pack sizes. Each looks up its product and, through
 * CheckWhichPopup, pushes a confirmation popup for it onto the History navigation stack. All three
 * share the one ConfirmPopup field.
 */
using UnityEngine;

public class FlowerDustBoosterPopup : SweetMonoBehaviour
{
    public GameObject flowerDustPopup;
    public ConfirmPopup confirmPopup;

	public void SmallFD()
	{
        IProduct shopItem = ProductFactory.GetShopItem(ProductID.FlowerDust_Small); 
        CheckWhichPopup(shopItem);
	}

    public void MediumFD()
    {
        IProduct shopItem = ProductFactory.GetShopItem(ProductID.FlowerDust_Medium);     
        CheckWhichPopup(shopItem);
    }
	
	public void LargeFD()
	{
        IProduct shopItem = ProductFactory.GetShopItem(ProductID.FlowerDust_Large);              
        CheckWhichPopup(shopItem);
	}

    private void CheckWhichPopup(IProduct si)
    {
        NavigateConfirmPopup navConfirm = new NavigateConfirmPopup(confirmPopup, si, null, false, true);
        History.Instance.PushHistory(navConfirm); 
    }
}
