// Stand-in for NGUI's UIEventListener: a component that turns the input messages its object receives (OnClick, OnPress, OnHover) into delegate calls.
using UnityEngine;

/// <summary>
/// Attach with Get(go) and set the delegates; the input system sends OnClick / OnPress / OnHover to
/// the object under the pointer (SendMessage), or a caller invokes them directly to simulate input.
/// Each delegate gets the listener's object.
/// </summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);

	/// <summary>Called when the object is clicked (pressed and released on it).</summary>
	public VoidDelegate onClick;

	/// <summary>Called when a press on the object starts (true) and ends (false).</summary>
	public BoolDelegate onPress;

	/// <summary>Called when the pointer comes over the object (true) and leaves it (false).</summary>
	public BoolDelegate onHover;

	/// <summary>
	/// The listener on go, added first when there is none.
	/// </summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null)
		{
			listener = go.AddComponent<UIEventListener>();
		}
		return listener;
	}

	/// <summary>
	/// The object was clicked.
	/// </summary>
	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	/// <summary>
	/// A press on the object started (true) or ended (false).
	/// </summary>
	public void OnPress(bool isPressed)
	{
		if (onPress != null)
		{
			onPress(gameObject, isPressed);
		}
	}

	/// <summary>
	/// The pointer came over the object (true) or left it (false).
	/// </summary>
	public void OnHover(bool isOver)
	{
		if (onHover != null)
		{
			onHover(gameObject, isOver);
		}
	}
}
