// Stand-in for UnityEngine.MeshCollider: a mesh-shaped physics shape (kept; nothing collides).
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		public bool convex { get; set; }
	}
}
