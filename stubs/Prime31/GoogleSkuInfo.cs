// Stand-in for Prime31.GoogleSkuInfo: a store product description handed back by an inventory query.
namespace Prime31
{
	/// <summary>
	/// One product of the store's catalogue, as an inventory query returns it. The project only passes
	/// the list along (BBhPurchaseManagerImpl reads none of its members), so it carries nothing.
	/// </summary>
	public class GoogleSkuInfo
	{
	}
}
