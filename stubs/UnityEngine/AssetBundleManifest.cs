// Stand-in for UnityEngine.AssetBundleManifest: the list of bundles a build holds (none here).
namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
		internal AssetBundleManifest()
		{
		}
	}
}
