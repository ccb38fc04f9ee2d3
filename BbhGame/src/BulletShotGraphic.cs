/*
 * Shows a shot briefly: at half of bulletDisplayTime the texture offset moves to (0.5, 0.5), and
 * at the full time the object is destroyed.
 */
using UnityEngine;

public class BulletShotGraphic : MonoBehaviour {

    public float bulletDisplayTime = 0.2f;

	// Use this for initialization
	void Awake () {
        Invoke("ChangeUV", bulletDisplayTime / 2f);
        Destroy(gameObject, bulletDisplayTime);
    }

    void ChangeUV()
    {
        this.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.5f, 0.5f);
    }
	
	
}
