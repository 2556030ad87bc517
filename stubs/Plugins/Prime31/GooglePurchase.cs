// Replaces Prime31's GooglePurchase: a purchase made through Google In-App Billing.
/// <summary>A purchase: its product, order and token.</summary>
public class GooglePurchase
{
    public string productId { get; set; }
    public string orderId { get; set; }
    public string purchaseToken { get; set; }
}
