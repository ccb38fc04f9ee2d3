// Stand-in for UnityEngine.SphereCollider: a sphere-shaped physics shape (kept; nothing collides).
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
	}
}
