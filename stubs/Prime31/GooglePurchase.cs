// Stand-in for Prime31.GooglePurchase: one purchase owned by the player, as the billing service reports it.
namespace Prime31
{
	/// <summary>
	/// A purchase the store reports as owned. The stand-in makes one only for a purchase a test set
	/// paid (GoogleIAB.bAnswerPaid); otherwise a test builds one and hands it to GoogleIAB.AddOwnedPurchase.
	/// </summary>
	public class GooglePurchase
	{
		/// <summary>The product (sku) that was bought.</summary>
		public string productId { get; set; }

		/// <summary>The purchase record, as JSON, that the store signed.</summary>
		public string originalJson { get; set; }

		/// <summary>The store's signature of originalJson.</summary>
		public string signature { get; set; }
	}
}
