// Stand-in for UnityEngine.StaticBatchingUtility: merges static meshes for drawing (nothing to merge here).
namespace UnityEngine
{
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot)
		{
		}
	}
}
