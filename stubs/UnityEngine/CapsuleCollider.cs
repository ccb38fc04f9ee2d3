// Stand-in for UnityEngine.CapsuleCollider: a capsule-shaped physics shape (kept; nothing collides).
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
		public float height { get; set; } = 2f;
		public float radius { get; set; } = 0.5f;
	}
}
