// Stand-in for NGUI's UIScrollView: scrolls its content inside the clip region of its panel; ResetPosition and UpdateScrollbars work from the bounds of the widgets it holds.
using UnityEngine;

/// <summary>
/// Content (the widgets under this object) seen through the clip region of the UIPanel on the same
/// object. Scrolling moves this object and moves the panel's clipOffset back by as much, so the
/// clip region stays put on screen while the content moves.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	protected UIWidget.Pivot _ContentPivot = UIWidget.Pivot.TopLeft;

	/// <summary>
	/// Scroll bar showing the vertical scroll position, when the view has one.
	/// </summary>
	public UIProgressBar verticalScrollBar = null;

	/// <summary>
	/// Which corner or side of the content ResetPosition lines up with the same one of the clip region.
	/// </summary>
	public UIWidget.Pivot contentPivot
	{
		get { return _ContentPivot; }
		set { _ContentPivot = value; }
	}

	/// <summary>
	/// Scrolls back to the start: the content's contentPivot point is brought onto the clip region's
	/// one, and the scroll bar goes to 0.
	/// </summary>
	public void ResetPosition()
	{
		Rect content;
		Rect clip;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null && panel.GetClipRect(out clip) && UIWidget.CalculateRelativeBounds(transform, transform, out content))
		{
			Vector2 contentPoint = PivotPoint(content, _ContentPivot);
			Vector2 clipPoint = PivotPoint(clip, _ContentPivot);
			MoveRelative(panel, new Vector2(clipPoint.x - contentPoint.x, clipPoint.y - contentPoint.y));
		}

		if (verticalScrollBar != null)
		{
			verticalScrollBar.value = 0f;
		}
	}

	/// <summary>
	/// Sets the scroll bar from where the content is: 0 when its top is at the top of the clip
	/// region, 1 when its bottom is at the bottom. Content no taller than the region reads 0.
	/// The bounds are always measured again, so recalculateBounds changes nothing.
	/// </summary>
	public void UpdateScrollbars(bool recalculateBounds)
	{
		if (verticalScrollBar == null)
		{
			return;
		}

		Rect content;
		Rect clip;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null || !panel.GetClipRect(out clip) || !UIWidget.CalculateRelativeBounds(transform, transform, out content))
		{
			return;
		}

		float hidden = content.height - clip.height;
		if (hidden <= 0f)
		{
			verticalScrollBar.value = 0f;
		}
		else
		{
			float contentTop = content.y + content.height;
			float clipTop = clip.y + clip.height;
			verticalScrollBar.value = (contentTop - clipTop) / hidden;
		}
	}

	/// <summary>
	/// Moves the content by delta while the clip region stays where it is on screen.
	/// </summary>
	private void MoveRelative(UIPanel panel, Vector2 delta)
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(pos.x + delta.x, pos.y + delta.y, pos.z);
		Vector2 offset = panel.clipOffset;
		panel.clipOffset = new Vector2(offset.x - delta.x, offset.y - delta.y);
	}

	private static Vector2 PivotPoint(Rect r, UIWidget.Pivot pivot)
	{
		float left = r.x;
		float right = r.x + r.width;
		float bottom = r.y;
		float top = r.y + r.height;
		float midX = r.x + r.width * 0.5f;
		float midY = r.y + r.height * 0.5f;
		switch (pivot)
		{
			case UIWidget.Pivot.TopLeft: return new Vector2(left, top);
			case UIWidget.Pivot.Top: return new Vector2(midX, top);
			case UIWidget.Pivot.TopRight: return new Vector2(right, top);
			case UIWidget.Pivot.Left: return new Vector2(left, midY);
			case UIWidget.Pivot.Right: return new Vector2(right, midY);
			case UIWidget.Pivot.BottomLeft: return new Vector2(left, bottom);
			case UIWidget.Pivot.Bottom: return new Vector2(midX, bottom);
			case UIWidget.Pivot.BottomRight: return new Vector2(right, bottom);
			default: return new Vector2(midX, midY);
		}
	}
}
