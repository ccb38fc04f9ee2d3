// Stand-in for NGUI's UIPanel: the clipping container of widgets; keeps its clip region, clip offset and alpha (nothing is drawn).
using UnityEngine;

/// <summary>
/// A panel gathers the widgets under it and may clip them to a region. baseClipRegion is the
/// region (x, y = centre, z, w = size) and clipOffset moves it, which is how scroll views scroll.
/// </summary>
public class UIPanel : MonoBehaviour
{
	#region Fields

	protected Vector4 _BaseClipRegion = new Vector4(0f, 0f, 0f, 0f);
	protected Vector2 _ClipOffset = new Vector2(0f, 0f);
	protected float _Alpha = 1f;

	#endregion

	#region Properties

	/// <summary>
	/// Clip region: centre in x and y, width in z, height in w. A zero size means no clipping.
	/// </summary>
	public Vector4 baseClipRegion
	{
		get { return _BaseClipRegion; }
		set { _BaseClipRegion = value; }
	}

	/// <summary>
	/// Offset of the clip region from baseClipRegion's centre.
	/// </summary>
	public Vector2 clipOffset
	{
		get { return _ClipOffset; }
		set { _ClipOffset = value; }
	}

	/// <summary>
	/// Opacity applied to every widget of the panel.
	/// </summary>
	public float alpha
	{
		get { return _Alpha; }
		set { _Alpha = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Width of the panel's area: the clip region's when it clips, else the screen's.
	/// </summary>
	public float width
	{
		get { return _BaseClipRegion.z > 0f ? _BaseClipRegion.z : Screen.width; }
	}

	/// <summary>
	/// Height of the panel's area: the clip region's when it clips, else the screen's.
	/// </summary>
	public float height
	{
		get { return _BaseClipRegion.w > 0f ? _BaseClipRegion.w : Screen.height; }
	}

	#endregion

	/// <summary>
	/// The region shown, in the panel's space: baseClipRegion moved by clipOffset (x, y = bottom-left
	/// corner). False when the panel does not clip.
	/// </summary>
	internal bool GetClipRect(out Rect clip)
	{
		float w = width;
		float h = height;
		float cx = _BaseClipRegion.x + _ClipOffset.x;
		float cy = _BaseClipRegion.y + _ClipOffset.y;
		clip = new Rect(cx - w * 0.5f, cy - h * 0.5f, w, h);
		return _BaseClipRegion.z > 0f && _BaseClipRegion.w > 0f;
	}
}
