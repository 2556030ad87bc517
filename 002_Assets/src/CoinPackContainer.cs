/*
 * One coin-pack button. CoinWindow fills its fields and calls Setup to show the amount and price,
 * and Buy runs CoinWindow.Buy as a coroutine that lives on this button.
 */
using UnityEngine;

public class CoinPackContainer : SweetMonoBehaviour
{
    public int coins;
    public double cost;
    public string formattedPrice;

    public TextMesh amountText;
    public TextMesh priceText;
    public CoinWindow coinWindow;

    public void Setup()
    {
        amountText.text = string.Empty + coins + " coins";
        priceText.text = formattedPrice;
    }
    public void Buy()
    {
        StartCoroutine(coinWindow.Buy(coins, cost));
    }
}
