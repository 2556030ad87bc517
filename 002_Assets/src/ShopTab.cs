/*
 * Shop tab button that reports clicks to the ShopGUI on its root object and logs the opened
 * category. SetSelected tweens the parent's scale to 1.2 when selected or back to 1 over 0.2
 * seconds.
 */
using UnityEngine;

public class ShopTab : SweetMonoBehaviour
{
    public ShopItemCategory category;
    
    private ShopGUI shopGUI;
    
    private void Awake()
    {
        this.shopGUI = base.transform.root.GetComponent<ShopGUI>();
    }
    
    public void OnClick()
    {
        this.shopGUI.TabWasClicked(this);
        MetricsManager.ShopOpenTab(this.category.ToString());
    }
    
    public void SetSelected(bool selected)
    {
        // The tween starts from the parent's current scale, so a switch partway through a tween
        // carries on from where it is.
        TweenScale tweenScale = UITweener.Begin<TweenScale>(base.transform.parent.gameObject, 0.2f);
        tweenScale.from = base.transform.parent.localScale;
        if (selected)
        {
            tweenScale.to = new Vector3(1.2f, 1.2f, 1f);
        }
        else
        {
            tweenScale.to = new Vector3(1f, 1f, 1f);
        }
    }
}
