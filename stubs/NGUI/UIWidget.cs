// Stand-in for NGUI's UIWidget: the base of every drawn widget; keeps colour, alpha, size, depth and pivot (nothing is drawn).
using UnityEngine;

/// <summary>
/// A rectangle on the GUI: its colour (and alpha), size in pixels, draw depth and the pivot its
/// position refers to. Values set are kept and read back; the stand-in renders nothing.
/// </summary>
public class UIWidget : MonoBehaviour
{
	/// <summary>
	/// The point of the rectangle that the transform's position stands for.
	/// </summary>
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	/// <summary>
	/// Which side, if any, keeps the width/height ratio: the other one follows it.
	/// </summary>
	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	#region Fields

	protected Color _Color = Color.white;
	protected int _Width = 100;
	protected int _Height = 100;
	protected int _Depth = 0;
	protected Pivot _Pivot = Pivot.Center;
	protected AspectRatioSource _KeepAspectRatio = AspectRatioSource.Free;
	protected float _AspectRatio = 1f;
	protected bool _bChanged = true;

	#endregion

	#region Properties

	/// <summary>
	/// Tint of the widget; its alpha is the widget's alpha.
	/// </summary>
	public Color color
	{
		get { return _Color; }
		set
		{
			_Color = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// Opacity, 0 to 1: the alpha of color.
	/// </summary>
	public float alpha
	{
		get { return _Color.a; }
		set
		{
			Color c = _Color;
			c.a = value;
			color = c;
		}
	}

	/// <summary>
	/// Width in pixels. With keepAspectRatio BasedOnWidth the height follows it.
	/// </summary>
	public int width
	{
		get { return _Width; }
		set
		{
			_Width = value;
			if (_KeepAspectRatio == AspectRatioSource.BasedOnWidth && _AspectRatio > 0f)
			{
				_Height = Mathf.RoundToInt(_Width / _AspectRatio);
			}
			_bChanged = true;
		}
	}

	/// <summary>
	/// Height in pixels. With keepAspectRatio BasedOnHeight the width follows it.
	/// </summary>
	public int height
	{
		get { return _Height; }
		set
		{
			_Height = value;
			if (_KeepAspectRatio == AspectRatioSource.BasedOnHeight)
			{
				_Width = Mathf.RoundToInt(_Height * _AspectRatio);
			}
			_bChanged = true;
		}
	}

	/// <summary>
	/// Draw order: higher depths draw over lower ones.
	/// </summary>
	public int depth
	{
		get { return _Depth; }
		set
		{
			_Depth = value;
			_bChanged = true;
		}
	}

	public Pivot pivot
	{
		get { return _Pivot; }
		set
		{
			_Pivot = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// Setting it to a side other than Free keeps the present width/height ratio from then on.
	/// </summary>
	public AspectRatioSource keepAspectRatio
	{
		get { return _KeepAspectRatio; }
		set
		{
			_KeepAspectRatio = value;
			if (value != AspectRatioSource.Free && _Height > 0)
			{
				_AspectRatio = (float)_Width / _Height;
			}
			_bChanged = true;
		}
	}

	/// <summary>
	/// Width and height as a vector.
	/// </summary>
	public Vector2 localSize
	{
		get { return new Vector2(_Width, _Height); }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Snaps the widget to whole pixels. Subclasses that know their source image also take its size.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		_bChanged = true;
	}

	/// <summary>
	/// Marks the widget as changed, so its geometry is rebuilt at the end of the frame.
	/// </summary>
	public void SetDirty()
	{
		_bChanged = true;
	}

	/// <summary>
	/// End of frame: the stand-in has no geometry to rebuild, so the change mark is just cleared.
	/// </summary>
	protected virtual void LateUpdate()
	{
		_bChanged = false;
	}

	#endregion

	#region Layout helpers (used by UITable and UIScrollView)

	/// <summary>
	/// The widget's rectangle in its own transform's space, placed by its pivot.
	/// </summary>
	internal Rect GetLocalRect()
	{
		float fx = 0.5f;
		float fy = 0.5f;
		switch (_Pivot)
		{
			case Pivot.TopLeft: fx = 0f; fy = 1f; break;
			case Pivot.Top: fx = 0.5f; fy = 1f; break;
			case Pivot.TopRight: fx = 1f; fy = 1f; break;
			case Pivot.Left: fx = 0f; fy = 0.5f; break;
			case Pivot.Center: fx = 0.5f; fy = 0.5f; break;
			case Pivot.Right: fx = 1f; fy = 0.5f; break;
			case Pivot.BottomLeft: fx = 0f; fy = 0f; break;
			case Pivot.Bottom: fx = 0.5f; fy = 0f; break;
			case Pivot.BottomRight: fx = 1f; fy = 0f; break;
		}
		return new Rect(-fx * _Width, -fy * _Height, _Width, _Height);
	}

	/// <summary>
	/// Bounds, in relativeTo's space, of the active widgets on content and under it. Rotation is not
	/// taken into account; position and scale are. False when there is no such widget.
	/// </summary>
	internal static bool CalculateRelativeBounds(Transform relativeTo, Transform content, out Rect bounds)
	{
		bounds = new Rect(0f, 0f, 0f, 0f);
		bool bFound = false;
		float xMin = 0f, yMin = 0f, xMax = 0f, yMax = 0f;

		UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in widgets)
		{
			if (!widget.enabled || !widget.gameObject.activeInHierarchy)
			{
				continue;
			}
			Rect r = widget.GetLocalRect();
			Vector2 a = ToAncestorSpace(widget.transform, relativeTo, new Vector2(r.x, r.y));
			Vector2 b = ToAncestorSpace(widget.transform, relativeTo, new Vector2(r.x + r.width, r.y + r.height));
			float x0 = Mathf.Min(a.x, b.x), x1 = Mathf.Max(a.x, b.x);
			float y0 = Mathf.Min(a.y, b.y), y1 = Mathf.Max(a.y, b.y);
			if (!bFound)
			{
				xMin = x0; xMax = x1; yMin = y0; yMax = y1;
				bFound = true;
			}
			else
			{
				xMin = Mathf.Min(xMin, x0); xMax = Mathf.Max(xMax, x1);
				yMin = Mathf.Min(yMin, y0); yMax = Mathf.Max(yMax, y1);
			}
		}

		if (bFound)
		{
			bounds = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}
		return bFound;
	}

	/// <summary>
	/// Carries a point from from's space up the parents into ancestor's space (the root's when
	/// ancestor is not above it).
	/// </summary>
	private static Vector2 ToAncestorSpace(Transform from, Transform ancestor, Vector2 point)
	{
		float x = point.x;
		float y = point.y;
		Transform t = from;
		while (t != null && t != ancestor)
		{
			Vector3 scale = t.localScale;
			Vector3 pos = t.localPosition;
			x = x * scale.x + pos.x;
			y = y * scale.y + pos.y;
			t = t.parent;
		}
		return new Vector2(x, y);
	}

	#endregion
}
