using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Assets.Cysavan.AdventureFramework.Store
{
    /// <summary>
    /// The StoreFront class provides functionality to request and buy coins.
    /// </summary>
    abstract public class StoreFront : IDisposable
    {
        /// The base url for purchases
        private const string BaseUrl = "shop/";

        /// <summary>
        /// Static and shared by every store instance; an inventory query can replace it.
        /// </summary>
        public static List<CoinPack> CoinPacks;
        public delegate void StoreFrontEventHandler();

        public event StoreFrontEventHandler OnCoinsPurchaseSuccess;
        public event StoreFrontEventHandler OnCoinsPurchaseFail;


        private string cachedTransactionId;

        /// <summary>
        /// Reads the price from the text resource "shop.coins.N"; if the text does not parse, the
        /// price is 0.
        /// </summary>
        public static double GetPriceByCoinAmount(int coinAmount)
        {
            double price = 0;
            Double.TryParse(Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("shop.coins." + coinAmount.ToString()), out price);
            return price;
        }

        public static string GetCurrencyName()
        {
            return Assets.Cysavan.AdventureFramework.i18n.TextResource.GetString("shop.currencyName");
        }

        /// <summary>
        /// Built-in packs used until a platform store replaces the list.
        /// </summary>
        static StoreFront()
        {
            StoreFront.CoinPacks = new List<CoinPack>() { 
                new CoinPack {CoinAmount = 40, Price = GetPriceByCoinAmount(40), FormattedPrice = GetPriceByCoinAmount(40) + " " + GetCurrencyName(), Identifier="flowerpop.coins.40"},
                new CoinPack {CoinAmount = 120, Price = GetPriceByCoinAmount(120),FormattedPrice = GetPriceByCoinAmount(120) + " " + GetCurrencyName(), Identifier="flowerpop.coins.120"},
                new CoinPack {CoinAmount = 220, Price = GetPriceByCoinAmount(220),FormattedPrice = GetPriceByCoinAmount(220) + " " + GetCurrencyName(), Identifier="flowerpop.coins.220"},
                new CoinPack {CoinAmount = 700, Price = GetPriceByCoinAmount(700),FormattedPrice = GetPriceByCoinAmount(700) + " " + GetCurrencyName(), Identifier="flowerpop.coins.700"},
                new CoinPack {CoinAmount = 1500, Price = GetPriceByCoinAmount(1500),FormattedPrice = GetPriceByCoinAmount(1500) + " " + GetCurrencyName(), Identifier="flowerpop.coins.1500"}
            };
        }

        /// <summary>
		/// Gets the store product identifiers of the coin packs.
		/// </summary>
		/// <value>The product identifiers.</value>
		virtual public string[] ProductIdentifiers 
		{
			get {
                return StoreFront.CoinPacks.Select(pack => pack.Identifier).ToArray();
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the user can make a purchase.
		/// </summary>
		/// <value><c>true</c> if this instance can make purchase; otherwise, <c>false</c>.</value>
		virtual public bool CanMakePurchase() 
		{
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				Debug.Log("Can't make purchase due to no connection");
			}
			// Needs both a network connection and an authenticated user.
			return (Application.internetReachability != NetworkReachability.NotReachable && 
            		AdventureFrameworkGrandWizard.Instance.IsAuthenticated);
		}
		
		/// <summary>
		/// Gets the network.
		/// </summary>
		/// <value>The network.</value>
		abstract protected string Network 
		{
			get;
		}

		/// <summary>
		/// Call this to get coins!
		/// </summary>
		public void PurchaseCoins(int amount)
        {
            // FirstOrDefault returns null when no pack has this amount.
            var coinPack = StoreFront.CoinPacks
				.FirstOrDefault(pack => pack.CoinAmount == amount);

            // Packs with an empty identifier are not bought.
            if (string.IsNullOrEmpty(coinPack.Identifier))
            {
                return;
            }
            
            MakePlatformPurchase(coinPack);
		}
			
		protected abstract void MakePlatformPurchase(CoinPack coinPack);
		
		virtual protected void FinishPurchaseHook(string transactionId) 
		{
			// does nothing here
		}
		
		/// <summary>
		/// Contacts the web api to communicate the purchase and get coins !
		/// </summary>
		/// <param name='itemId'>
		/// the purchased item identifier
		/// </param>
		/// <param name='transactionId'>
		/// Optional: the purchase transaction id
		/// </param>
		/// <param name='receiptData'>
		/// Optional: the platform purchase receit. It was used in iOS to do receipt validation
		/// </param>
		protected void PurchaseCoins(string itemId, string transactionId, string receiptData)
		{
			var body = new Hashtable();
			body.Add("Token", AdventureFrameworkGrandWizard.Instance.AuthToken);
			body.Add("ItemId", itemId);
			body.Add("TransactionId", transactionId);
			body.Add("ReceiptData", receiptData);
			
			// The network name picks the endpoint, for example "shop/PurchaseCoinsGoogle/".
			var request = new HTTP.Request( "POST", AdventureFrameworkGrandWizard.Endpoint + "shop/PurchaseCoins" + Network + "/", body)
			{ 
				maximumRetryCount = 2
			};

			// Kept so the duplicate-transaction reply can finish the stored transaction, because
			// that reply carries no id.
			this.cachedTransactionId = transactionId;

			request.Send(CoinsPurchased, timeoutInMilliseconds: 3000);
		}
		
		private void CoinsPurchased(HTTP.Request request)
		{
			// A missing or empty reply counts as a failed purchase.
			if(request.response == null || string.IsNullOrEmpty(request.response.Text)) 
			{
				this.OnCoinsPurchaseFail();
				return;
			}
				
			//Duplicate Transaccion				
			if (request.response.Text.ToLower().Contains("duplicatetransactionexception"))	
			{
				FinishPurchaseHook(this.cachedTransactionId);
				this.OnCoinsPurchaseFail();
				return;
			}

			var response = new JSONObject(request.response.Text);


			string transactionId = string.Empty;
            if(response["TransactionId"] != null)
            {
                transactionId = response["TransactionId"].str;
            }			
			
			// A negative ResponseValue returns quietly, firing neither success nor failure and
			// leaving the purchase unfinished.
			if ((int)response["ResponseValue"].n < 0)
			{
				return;
			}
            

            MetricsManager.ShopCoinWindow(Application.loadedLevelName, (int)response["ResponseValue"].n, true);
            
            AchievementManager.AchievementProgress("APurchasedCoins", 100);
            
            // The server's coin total replaces the local total and is also written to prefs.
            AdventureFrameworkGrandWizard.Instance.user.Coins = (int)response["Coins"].n;

            UserPrefs.SetInt("Coins", AdventureFrameworkGrandWizard.Instance.user.Coins);

			// The platform purchase is finished only after the coins are stored.
			FinishPurchaseHook(transactionId);

			this.OnCoinsPurchaseSuccess();
		}
		
		public void PurchaseFailed () 
		{
			this.OnCoinsPurchaseFail ();			
		}
				
		virtual public void RefreshProductList() 
		{
			
		}
		
		/// <summary>
		/// Perform clean up after the store keeper
		/// </summary>
		virtual public void Dispose() 
		{
		}
	}
}
