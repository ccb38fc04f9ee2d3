// Stand-in for NGUI's UIStretch: sizes its widget to a container; the stand-in has no screen layout to fit, so it only keeps its settings.
using UnityEngine;

/// <summary>
/// Stretches the widget of its object to fit a container, every frame or, with runOnlyOnce, on the
/// first frame only, after which it turns itself off.
/// </summary>
public class UIStretch : MonoBehaviour
{
	/// <summary>Stretch on the first frame only, then disable the component.</summary>
	public bool runOnlyOnce = true;

	protected virtual void Update()
	{
		// Nothing is laid out on screen here, so there is nothing to fit to.
		if (runOnlyOnce)
		{
			enabled = false;
		}
	}
}
