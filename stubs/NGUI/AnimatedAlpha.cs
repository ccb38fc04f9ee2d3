// Stand-in for NGUI's AnimatedAlpha: an animatable alpha that it passes on to the widget or panel of its object.
using UnityEngine;

/// <summary>
/// Holds an alpha value (set by code or by an animation) and applies it to the UIWidget and/or
/// UIPanel on the same object, at once when set and again every frame.
/// </summary>
public class AnimatedAlpha : MonoBehaviour
{
	protected float _Alpha = 1f;

	/// <summary>
	/// Opacity, 0 to 1, of the widget or panel on this object.
	/// </summary>
	public float alpha
	{
		get { return _Alpha; }
		set
		{
			_Alpha = value;
			Apply();
		}
	}

	protected virtual void OnEnable()
	{
		Apply();
	}

	protected virtual void LateUpdate()
	{
		Apply();
	}

	private void Apply()
	{
		if (gameObject == null)
		{
			return;
		}
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.alpha = _Alpha;
		}
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			panel.alpha = _Alpha;
		}
	}
}
