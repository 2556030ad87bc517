using Assets.Cysavan.AdventureFramework;
using UnityEngine;

/// <summary>
/// Plain data holder for a shop entry; the purchased state is kept by ShopManager rather than in
/// this object.
/// </summary>
public class Product : IProduct
{
    public string sprite;

    public int ItemID { get; set; }

    public string Name { get; set; }

    public string ResourceName { get; set; }

    public string Description { get; set; }

    public bool IsUnique { get; set; }

    public int Category { get; set; }

    public int Quantity { get; set; }

    public int Cost { get; set; }

    /// <summary>
    /// When true, IconPath is a Resources path to a 3D prefab; when false, it is an NGUI sprite
    /// name.
    /// </summary>
    public bool IconIsResource { get; set; }

    public string IconPath { get; set; }

    public bool IsAlreadyPurchased()
    {        
        return ShopManager.ApparelPurchased(this);
    }
}
