/*
 * Scene script that, on start, puts a copy of targetObject at each entry of locationalObjects;
 * pressing G loads the BbhMain scene.
 */
using UnityEngine;

using System.Collections.Generic;



public class SkylarWorkSceneScript : MonoBehaviour {

	
	
	public GameObject targetObject;
	

	
	
	public float StartPointX;
	public float StartPointY; 
	
	public float ControlPointX = 20f;
	public float ControlPointY = 50f;
	
	public float EndPointX = 50f;
	public float EndPointY; 
	
	public float CurveX;
	public float CurveY;
	
	private float BezierTime;
	
	public Transform mySphere;
	
	public List<GameObject> locationalObjects = new List<GameObject>();
	
	
	
	// Use this for initialization
	void Start () {
		
		for(int i = 0; i < locationalObjects.Count; i++)
		{
			
			GameObject tempObject = Instantiate(targetObject, locationalObjects[i].transform.position, Quaternion.identity) as GameObject;
			
			// Parenting each copy to its marker makes it follow that marker, and copying the
			// rotation matches the marker's orientation, since the copy was spawned with identity
			// rotation.
			tempObject.transform.parent = locationalObjects[i].transform;
			
			tempObject.transform.rotation = locationalObjects[i].transform.rotation;
			
			
		}
		
		
		
	}
	
	
	
	
	
	
	// Update is called once per frame
	void Update () {
		
		if(Input.GetKeyDown(KeyCode.G))
		{
			Application.LoadLevel("BbhMain");
			
		}
		
		
		
	}
}
