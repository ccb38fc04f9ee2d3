// Stand-in for UnityEngine.Rigidbody: a physics body's velocities (kept; forces change the velocity, nothing is simulated).
namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }

		/// <summary>A force over one fixed step on a body of mass 1.</summary>
		public void AddForce(Vector3 force)
		{
			velocity = velocity + force * Time.fixedDeltaTime;
		}
	}
}
