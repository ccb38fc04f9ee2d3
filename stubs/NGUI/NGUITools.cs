// Stand-in for NGUI's NGUITools: the helper the code calls (SetLayer).
using UnityEngine;

/// <summary>
/// GUI helpers.
/// </summary>
public static class NGUITools
{
	/// <summary>
	/// Puts go and everything under it on the layer.
	/// </summary>
	public static void SetLayer(GameObject go, int layer)
	{
		if (go == null)
		{
			return;
		}
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayer(t.GetChild(i).gameObject, layer);
		}
	}
}
