/*
 * Google Play billing front for buying coin packs. The constructor subscribes to the billing
 * events, then starts the billing service and asks for the inventory of product identifiers. The
 * inventory reply replaces the static coin pack list. A purchase records the pending product id
 * and hands success to the base PurchaseCoins for server crediting. FinishPurchaseHook, called
 * back by the base class, consumes and clears that id.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;


namespace Assets.Cysavan.AdventureFramework.Store
{
	public class AndroidStore : StoreFront 
	{
		private const string PublicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
		private bool billingIsSupported;
		private string pendingPurchaseItemId;
		
		/// <summary>
		/// Handlers are attached before init and the inventory query so that the results of those
		/// calls reach this instance.
		/// </summary>
		public AndroidStore() 
		{
			GoogleIABManager.billingSupportedEvent += OnBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
			GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent += PurchaseOnConsume;
			GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
			GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
			
			GoogleIAB.init(PublicKey);
			Debug.Log("query android inventory");
			GoogleIAB.queryInventory(ProductIdentifiers);
		}
		
		/// <summary>
		/// Example: base identifier flowerpop.coins.40 becomes android.flowerpop.coins.40.
		/// </summary>
		public override string[] ProductIdentifiers {
			get {
				return StoreFront.CoinPacks.Select(pack => "android." + pack.Identifier).ToArray();
			}
		}
		
		protected override string Network {
			get {
				return "Google";
			}
		}
		
		private void OnBillingSupported() 
		{
			billingIsSupported = true;
		}
		
		private void OnBillingNotSupported(string error) 
		{
			billingIsSupported = false;
			Debug.Log("AndroidStore: Billing not supported: \"" + error + "\"");
		}
		
		/// <summary>
		/// billingIsSupported starts false, so purchases stay blocked until billingSupportedEvent
		/// has fired.
		/// </summary>
		public override bool CanMakePurchase() 
		{
			return base.CanMakePurchase() && billingIsSupported;
		}
		
		protected override void MakePlatformPurchase(CoinPack coinPack) 
		{	
			// Kept because the failure and finish callbacks do not carry the product id.
			pendingPurchaseItemId = coinPack.Identifier;
			Debug.Log("Buying :"+pendingPurchaseItemId);
			GoogleIAB.purchaseProduct(pendingPurchaseItemId);	
		}
		
		private void OnPurchaseSucceeded(GooglePurchase purchase) 
		{
			Debug.Log(String.Format("google purchase succeded - productId: {0}, orderId: {1}", purchase.productId, purchase.orderId));
			
			// The order id is passed as the transaction id and the purchase token as the receipt
			// data.
			PurchaseCoins(purchase.productId, purchase.orderId, purchase.purchaseToken);
			//Transaccion Exitosa
		}
		
		private void OnPurchaseFailed(string error) 
		{
			Debug.Log("OnPurchaseFailed: " + error);
			//Transaccion Fallida
			GoogleIAB.consumeProduct(pendingPurchaseItemId);
			PurchaseFailed();
		}
		
		/// <summary>
		/// The base class calls this after the server credits coins or reports a duplicate
		/// transaction.
		/// </summary>
		protected override void FinishPurchaseHook(string transactionId) 
		{
			GoogleIAB.consumeProduct(pendingPurchaseItemId);
			//Finalizar transaccion
			pendingPurchaseItemId = null;
		}
		
		private void OnConsumePurchaseSucceeded(GooglePurchase purchase) 
		{
		}
	
		private void OnConsumePurchaseFailed(string error) 
		{
			Debug.Log("AndroidStore: Consume failed: \"" + error + "\"");
		}
		
		private void PurchaseOnConsume(GooglePurchase purchase) 
		{

		}
		
		private void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> info) 
		{
			List<int> restrictedPacks = new List<int>() { 10, 45, 150, 500, 999 }; 

			// If the reply has no items, the default packs from StoreFront stay in place.
			if (info.Count > 0)
			{
				StoreFront.CoinPacks = new List<CoinPack>();
			}
			foreach (GoogleSkuInfo item in info) 
			{
				Debug.Log("item.productId = " + item.productId);
				CoinPack pack = new CoinPack();
				pack.Identifier = item.productId;
				int coinAmount = 0;
				double price = 0;
				
				// Example: android.flowerpop.coins.120 strips to 120 and parses, so the pack holds
				// 120 coins. Ids that do not reduce to an integer are skipped. An unparsable price
				// leaves Price at 0.
				if (Int32.TryParse(pack.Identifier.Replace("android.flowerpop.coins.", string.Empty), out coinAmount))
				{
					pack.CoinAmount = coinAmount;
					pack.FormattedPrice = item.price + " " + item.priceCurrencyCode;
					Double.TryParse(item.price, out price);
					pack.Price = price;
					// Packs whose coin amount is on the restricted list are left out even if the
					// store returns them.
					if (!restrictedPacks.Contains(pack.CoinAmount))
					{
						StoreFront.CoinPacks.Add(pack);
					}
				}
			}
		}
		
		/// <summary>
		/// The events are static, so unsubscribing stops the manager from calling into this
		/// instance after disposal.
		/// </summary>
		public override void Dispose() 
		{
			GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
			GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
			GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
			GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
			GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
			GoogleIAB.unbindService();
		}
	}
}
