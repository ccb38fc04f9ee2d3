// Stand-in for Prime31.GoogleIAB: in-app billing requests; it answers "not supported" / "not paid" unless a test's own call says otherwise.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;

namespace Prime31
{
	/// <summary>
	/// Billing requests. Each request is answered at once through GoogleIABManager's events:
	/// <list type="bullet">
	/// <item>init: billingNotSupportedEvent, unless a test has called SetBillingSupported(true).</item>
	/// <item>purchaseProduct: purchaseFailedEvent (nothing paid), unless a test has set bAnswerPaid: then
	/// purchaseCompleteAwaitingVerificationEvent, and the product is owned until consumed.</item>
	/// <item>queryInventory: the purchases a test added with AddOwnedPurchase (none otherwise).</item>
	/// <item>consumeProduct: uses up such a purchase, or fails when the product is not owned.</item>
	/// </list>
	/// </summary>
	public static class GoogleIAB
	{
		/// <summary>Response code sent with purchaseFailedEvent when billing is unavailable.</summary>
		public const int _RESPONSE_BILLING_UNAVAILABLE = 3;

		/// <summary>Response code sent with purchaseFailedEvent when a purchase is refused.</summary>
		public const int _RESPONSE_ERROR = 6;

		#region Fields

		private static bool _bBillingSupported = false;
		private static bool _bInitialized = false;
		private static bool _bAutoVerifySignatures = true;
		private static int _NextPurchaseId = 1;
		private static string _PublicKey = null;
		private static string _LastPurchaseSku = null;
		private static string _LastDeveloperPayload = null;
		private static readonly List<GooglePurchase> _OwnedPurchases = new List<GooglePurchase>();

		#endregion

		#region What the stand-in was given

		/// <summary>True once init has run and found billing supported.</summary>
		public static bool isInitialized { get { return _bInitialized; } }

		/// <summary>The public key init was given.</summary>
		public static string publicKey { get { return _PublicKey; } }

		/// <summary>The last value given to setAutoVerifySignatures.</summary>
		public static bool autoVerifySignatures { get { return _bAutoVerifySignatures; } }

		/// <summary>The product of the last purchaseProduct call.</summary>
		public static string lastPurchaseSku { get { return _LastPurchaseSku; } }

		/// <summary>The developer payload of the last purchaseProduct call.</summary>
		public static string lastDeveloperPayload { get { return _LastDeveloperPayload; } }

		#endregion

		#region Test controls

		/// <summary>
		/// purchaseProduct answers "not completed" (nothing paid) unless a test sets this to true.
		/// </summary>
		public static bool bAnswerPaid { get; set; }

		/// <summary>
		/// Makes the next init answer billingSupportedEvent (true) or billingNotSupportedEvent (false,
		/// the default). Only a test calls this.
		/// </summary>
		public static void SetBillingSupported(bool bSupported)
		{
			_bBillingSupported = bSupported;
			if (!bSupported)
			{
				_bInitialized = false;
			}
		}

		/// <summary>
		/// Adds a purchase the store will report as owned. Only a test calls this.
		/// </summary>
		public static void AddOwnedPurchase(GooglePurchase purchase)
		{
			if (purchase != null)
			{
				_OwnedPurchases.Add(purchase);
			}
		}

		/// <summary>
		/// Back to the start: billing not supported, nothing paid or owned, nothing recorded.
		/// </summary>
		public static void ResetStandIn()
		{
			_bBillingSupported = false;
			bAnswerPaid = false;
			_bInitialized = false;
			_bAutoVerifySignatures = true;
			_PublicKey = null;
			_LastPurchaseSku = null;
			_LastDeveloperPayload = null;
			_OwnedPurchases.Clear();
		}

		#endregion

		#region Requests

		/// <summary>
		/// Starts the billing service with the app's public key and answers whether billing is supported.
		/// </summary>
		public static void init(string publicKey)
		{
			_PublicKey = publicKey;
			if (_bBillingSupported)
			{
				_bInitialized = true;
				GoogleIABManager.RaiseBillingSupported();
			}
			else
			{
				_bInitialized = false;
				Debug.Log("GoogleIAB.init: billing is not supported on this device");
				GoogleIABManager.RaiseBillingNotSupported("Billing service unavailable on device.");
			}
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
			_bAutoVerifySignatures = shouldVerify;
		}

		/// <summary>
		/// Asks for the owned purchases among the given products.
		/// </summary>
		public static void queryInventory(string[] skus)
		{
			if (!_bInitialized)
			{
				GoogleIABManager.RaiseQueryInventoryFailed("Billing service is not set up.");
				return;
			}

			List<string> wanted = new List<string>(skus ?? new string[0]);
			List<GooglePurchase> owned = new List<GooglePurchase>();
			foreach (GooglePurchase purchase in _OwnedPurchases)
			{
				if (ContainsSku(wanted, purchase.productId))
				{
					owned.Add(purchase);
				}
			}
			GoogleIABManager.RaiseQueryInventorySucceeded(owned, new List<GoogleSkuInfo>());
		}

		/// <summary>
		/// Asks to buy a product. It records the request and answers purchaseFailedEvent, unless
		/// bAnswerPaid is set: then the product is owned and its signed purchase data awaits verification.
		/// </summary>
		public static void purchaseProduct(string sku, string developerPayload)
		{
			_LastPurchaseSku = sku;
			_LastDeveloperPayload = developerPayload;
			Debug.Log("GoogleIAB.purchaseProduct: " + sku + (!_bInitialized ? " not bought (no billing service)" : bAnswerPaid ? " paid" : " not paid"));

			if (!_bInitialized)
			{
				GoogleIABManager.RaisePurchaseFailed("Billing service is not set up.", _RESPONSE_BILLING_UNAVAILABLE);
			}
			else if (bAnswerPaid)
			{
				JsonObject data = new JsonObject { ["productId"] = sku, ["developerPayload"] = developerPayload, ["purchaseToken"] = "local-token-" + (_NextPurchaseId++) };
				GooglePurchase purchase = new GooglePurchase { productId = sku, originalJson = data.ToJsonString(), signature = "local-signature" };
				_OwnedPurchases.Add(purchase);
				GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchase.originalJson, purchase.signature);
			}
			else
			{
				GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " was not completed.", _RESPONSE_ERROR);
			}
		}

		/// <summary>
		/// Uses up an owned purchase of the product so it can be bought again.
		/// </summary>
		public static void consumeProduct(string sku)
		{
			if (!_bInitialized)
			{
				GoogleIABManager.RaiseConsumePurchaseFailed("Billing service is not set up.");
				return;
			}

			for (int i = 0; i < _OwnedPurchases.Count; i++)
			{
				GooglePurchase purchase = _OwnedPurchases[i];
				if (string.Equals(purchase.productId, sku, StringComparison.OrdinalIgnoreCase))
				{
					_OwnedPurchases.RemoveAt(i);
					GoogleIABManager.RaiseConsumePurchaseSucceeded(purchase);
					return;
				}
			}
			GoogleIABManager.RaiseConsumePurchaseFailed("Item not owned: " + sku);
		}

		#endregion

		private static bool ContainsSku(List<string> skus, string sku)
		{
			foreach (string candidate in skus)
			{
				if (string.Equals(candidate, sku, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
