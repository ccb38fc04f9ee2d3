/*
 * Holds inspector-set links from a hit collider to its animal root, animal FSM and collider type.
 */
using UnityEngine;
using BbhGame;

public class HitColliderHelper : MonoBehaviour {

	public GameObject AnimalRoot;
	public string Type;
	public BbhAnimalFsm Fsm;
	public HitColliderType ColliderType;
	
	void Start () {
		
	}
	
	void Update () {
		
	}
	

}
