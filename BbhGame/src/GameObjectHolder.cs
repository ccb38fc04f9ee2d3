using UnityEngine;

/// <summary>
/// Lists the objects of a hunt environment (layout, lights, tree and grass containers, backdrop)
/// so EnvironmentPlacementHelper can find them by name without searching the hierarchy.
/// </summary>
public class GameObjectHolder : MonoBehaviour {

	public GameObject[] Gameobjects = new GameObject[0];

}
