/*
 * Editor helper: because Update also runs in edit mode, ticking EditorUseOnly_SetPos copies
 * MyTree's position, rotation and local scale onto this object once, then clears the flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TreeLinkHelper : MonoBehaviour {
	
	public GameObject MyTree;
	public bool IsActive;
	
	public bool EditorUseOnly_SetPos;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(EditorUseOnly_SetPos) {
			EditorUseOnly_SetPos = false;
			if(MyTree != null) {
				gameObject.transform.position = MyTree.transform.position;
				gameObject.transform.rotation = MyTree.transform.rotation;
				gameObject.transform.localScale = MyTree.transform.localScale;
			}
		}
	}
}
