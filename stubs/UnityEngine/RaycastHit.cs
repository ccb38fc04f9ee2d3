// Stand-in for UnityEngine.RaycastHit: what a ray hit (never anything here, as nothing collides).
namespace UnityEngine
{
	public struct RaycastHit
	{
		private Collider m_Collider;
		private Vector3 m_Point;

		public Collider collider
		{
			get { return m_Collider; }
		}

		public Vector3 point
		{
			get { return m_Point; }
		}

		public Transform transform
		{
			get { return (object)m_Collider != null ? m_Collider.transform : null; }
		}
	}
}
