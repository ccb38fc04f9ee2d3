// Stand-in for NGUI's UIAnchor: pins its object to a side or corner of a camera's view; the stand-in keeps the camera it is given.
using UnityEngine;

/// <summary>
/// Keeps its object at a side or corner of what uiCamera sees. Nothing is laid out on screen in the
/// stand-in, so the object stays where it is.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	/// <summary>The camera whose view the object is pinned to.</summary>
	public Camera uiCamera = null;
}
