/// <summary>
/// A shop product as the shop views and ShopManager read it.
/// </summary>
public interface IProduct
{
    int ItemID { get; set; }
    string Name { get; set; }
    string Description { get; set; }
    bool IsUnique { get; set; }
    int Category { get; set; }
    int Quantity { get; set; }
    int Cost { get; set; }
    bool IconIsResource { get; set; }
    string IconPath { get; set; }
}
