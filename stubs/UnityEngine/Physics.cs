// Stand-in for UnityEngine.Physics: ray queries; there is no physics world, so nothing is ever hit.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius)
		{
			return new RaycastHit[0];
		}
	}
}
