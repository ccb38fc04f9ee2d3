// Stand-in for Prime31.GoogleIABManager: the billing service's answers, delivered as static events.
using System;
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// The events through which the billing service answers GoogleIAB's requests. On a device the
	/// native side raises them; here GoogleIAB raises them at once, through the Raise* methods, with
	/// the "unpaid" answers unless a test has set GoogleIAB.bAnswerPaid.
	/// </summary>
	public static class GoogleIABManager
	{
		#region Events

		/// <summary>init found billing available.</summary>
		public static event Action billingSupportedEvent;

		/// <summary>init found billing unavailable; the text says why.</summary>
		public static event Action<string> billingNotSupportedEvent;

		/// <summary>queryInventory answered: the owned purchases and the product descriptions.</summary>
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;

		/// <summary>queryInventory failed; the text says why.</summary>
		public static event Action<string> queryInventoryFailedEvent;

		/// <summary>A purchase went through and waits for server verification: purchase data (JSON) and signature.</summary>
		public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

		/// <summary>A purchase did not go through: the error text and the response code.</summary>
		public static event Action<string, int> purchaseFailedEvent;

		/// <summary>consumeProduct used up an owned purchase.</summary>
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

		/// <summary>consumeProduct failed; the text says why.</summary>
		public static event Action<string> consumePurchaseFailedEvent;

		#endregion

		#region Raising

		public static void RaiseBillingSupported()
		{
			Action handler = billingSupportedEvent;
			if (handler != null)
			{
				handler();
			}
		}

		public static void RaiseBillingNotSupported(string error)
		{
			Action<string> handler = billingNotSupportedEvent;
			if (handler != null)
			{
				handler(error);
			}
		}

		public static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			Action<List<GooglePurchase>, List<GoogleSkuInfo>> handler = queryInventorySucceededEvent;
			if (handler != null)
			{
				handler(purchases, skus);
			}
		}

		public static void RaiseQueryInventoryFailed(string error)
		{
			Action<string> handler = queryInventoryFailedEvent;
			if (handler != null)
			{
				handler(error);
			}
		}

		public static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
		{
			Action<string, string> handler = purchaseCompleteAwaitingVerificationEvent;
			if (handler != null)
			{
				handler(purchaseData, signature);
			}
		}

		public static void RaisePurchaseFailed(string error, int response)
		{
			Action<string, int> handler = purchaseFailedEvent;
			if (handler != null)
			{
				handler(error, response);
			}
		}

		public static void RaiseConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			Action<GooglePurchase> handler = consumePurchaseSucceededEvent;
			if (handler != null)
			{
				handler(purchase);
			}
		}

		public static void RaiseConsumePurchaseFailed(string error)
		{
			Action<string> handler = consumePurchaseFailedEvent;
			if (handler != null)
			{
				handler(error);
			}
		}

		#endregion
	}
}
