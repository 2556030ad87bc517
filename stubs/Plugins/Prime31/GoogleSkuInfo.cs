// Replaces Prime31's GoogleSkuInfo: a product offered through Google In-App Billing.
/// <summary>A product: its id and price.</summary>
public class GoogleSkuInfo
{
    public string productId { get; set; }
    public string price { get; set; }
    public string priceCurrencyCode { get; set; }
}
