using UnityEngine;

/// <summary>
/// Added by MapNodeHelper to each arrow strip it lays over a map path. Slides the strip's texture
/// along its length so the arrows march from the node towards its target.
/// </summary>
public class PathArrowOffsetHelper : MonoBehaviour {

	/// <summary>
	/// Texture repeats scrolled per second.
	/// </summary>
	public float Speed = 1.0f;

	private UITexture _Texture;
	private float _Offset;

	void Start () {
		_Texture = GetComponent<UITexture>();
	}

	/// <summary>
	/// Runs after the Update in which MapNodeHelper resets the strip's rect to its new length, so
	/// only the x offset is changed and the rest is read back every frame.
	/// </summary>
	void LateUpdate () {
		if (_Texture == null)
			return;

		_Offset -= Speed * Time.deltaTime;
		// Kept within one repeat so the float never grows large.
		_Offset -= Mathf.Floor(_Offset);

		Rect uv = _Texture.uvRect;
		_Texture.uvRect = new Rect(_Offset, uv.y, uv.width, uv.height);
	}

}
