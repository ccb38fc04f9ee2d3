/*
 * Makes the object drift slowly along a direction whose starting sign is random. The direction
 * reverses once the object is more than maxDistance from its starting local position.
 */
using UnityEngine;


public class HuntCameraDrift : MonoBehaviour
{
	

	Vector3 initialPosition;
	
	public float driftSpeed = 0.05f;
	public float maxDistance = 1.0f;
	public Vector3 driftDirection = Vector3.right;
	// Use this for initialization
	
	void Start ()
	{
		initialPosition = transform.localPosition;
		
		if(Random.Range(0.0f, 1.0f) > 0.5f)
			driftDirection = -driftDirection;
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector3 targetDrift = transform.localPosition + transform.InverseTransformDirection(driftDirection);
		// Lerping toward one direction-length ahead moves about driftSpeed × deltaTime per frame,
		// roughly 0.05 units per second with the defaults.
		transform.localPosition = Vector3.Lerp(transform.localPosition, targetDrift, Time.deltaTime * driftSpeed);
		
		if(Vector3.Distance(transform.localPosition, initialPosition) > maxDistance)
		{
			driftDirection = -driftDirection;
		}
	}
}
