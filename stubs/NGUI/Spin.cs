// Stand-in for NGUI's Spin: turns its object steadily about its own axes.
using UnityEngine;

/// <summary>
/// Rotates the object every frame by rotationsPerSecond full turns per second about each local axis.
/// </summary>
public class Spin : MonoBehaviour
{
	/// <summary>Full turns per second about x, y and z.</summary>
	public Vector3 rotationsPerSecond = new Vector3(0f, 0.1f, 0f);

	protected virtual void Update()
	{
		float degrees = 360f * Time.deltaTime;
		transform.Rotate(rotationsPerSecond.x * degrees, rotationsPerSecond.y * degrees, rotationsPerSecond.z * degrees);
	}
}
