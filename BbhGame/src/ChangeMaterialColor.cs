/*
 * Fades this object's mesh every frame by writing AFH's alpha into the material's _Color, keeping
 * RGB white.
 */
using UnityEngine;

public class ChangeMaterialColor : MonoBehaviour {
    public SkinnedMeshRenderer SMR;
    public MeshRenderer MR;
    public AnimalFadeHelper AFH;

	// Use this for initialization
	void Start () {
        SMR = GetComponent<SkinnedMeshRenderer>();
        MR = GetComponent<MeshRenderer>();

    }
	
	// Update is called once per frame
	void Update () {
        // The skinned renderer takes priority. Renderer.material gives this renderer its own
        // material instance, so other objects sharing the material are not faded.
        if (SMR != null && AFH != null)
            SMR.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, AFH.Alpha));
        else if (MR != null && AFH != null)
            MR.material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, AFH.Alpha));
    }
}
