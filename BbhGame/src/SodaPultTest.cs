/*
 * Turns each launcher in SodaPults toward a random yaw between rotationMin and rotationMax, fires
 * a soda can once it is aimed, then waits a random time. Timers and target angles sit in two lists
 * with one entry per launcher, indexed by the same i.
 */
using UnityEngine;

using System.Collections.Generic;




public class SodaPultTest : MonoBehaviour {
	
	public GameObject[] SodaPults;
	public GameObject SodaCan;
	public GameObject SodaCanExplosion;
	
	public float rotationMax;
	public float rotationMin;
	
	public float roatationSpeed = 1f;
	
	public float randomShootTime = 2f;
	
	private List<float> randomShootTimers = new List<float>();
	private List<float> randomShootAngles = new List<float>();
	
	public float shootingForce = 1000f;
	
	
	
	// Use this for initialization
	void Start () {

		for(int i = 0; i < SodaPults.Length; i++)
		{
			
			randomShootAngles.Add(Random.RandomRange(rotationMin, rotationMax));
			
			randomShootTimers.Add(Random.RandomRange(0.1f, 1f));
			
		}
		
		
		
	
	}
	
	// Update is called once per frame
	void Update () {
		
		for(int i = 0; i < SodaPults.Length; i++)
		{
			
			// Once the timer is at or below zero it is no longer counted down; the launcher keeps
			// turning until aimed, then shoots and gets a new angle and a timer in
			// 0..randomShootTime.
			if(randomShootTimers[i] <= 0)
			{
				
				
				if(RotateToShoot(SodaPults[i], randomShootAngles[i]))
				{
					
					Debug.Log("Shooting!!!!");
					SpawnShootingCan(SodaPults[i]);
					randomShootAngles[i] = Random.RandomRange(rotationMin, rotationMax);
					
					randomShootTimers[i] = Random.RandomRange(0f, randomShootTime);
					
				}
				
			}
			else
			{
				
				randomShootTimers[i] -= Time.deltaTime;
				
			}
		}
		
		
	}
	
	
	
	bool RotateToShoot(GameObject obj , float rotationAngle)
	{
		
		bool result = false;
		
		// Within 2 degrees counts as aimed; otherwise Slerp covers a deltaTime fraction of the
		// remaining angle, about 1/60 at 60 fps, so turning slows near the target.
		if(Quaternion.Angle(Quaternion.Euler(0, rotationAngle, 0), obj.transform.rotation) >= 2)
		{
			
			obj.transform.rotation = Quaternion.Slerp(obj.transform.rotation, Quaternion.Euler(0, rotationAngle, 0), Time.deltaTime);
			
		}
		else
		{
			
			result = true;
			
			
		}
		
		
		return result;
		
	}
	
	

	void SpawnShootingCan(GameObject obj)
	{
		
		
		GameObject tempCan = Instantiate(SodaCan, obj.transform.position, Quaternion.identity) as GameObject;
		
		// Needs a Rigidbody on the SodaCan prefab; the force points along the launcher's forward
		// after it has turned.
		tempCan.GetComponent<Rigidbody>().AddForce(obj.transform.forward * shootingForce);
		
	}
	
	
}
