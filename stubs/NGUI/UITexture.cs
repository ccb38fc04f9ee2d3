// Stand-in for NGUI's UITexture: a widget showing a whole texture; keeps the texture and its uv rectangle (nothing is drawn).
using UnityEngine;

/// <summary>
/// A widget that shows a texture, or the part of it given by uvRect.
/// </summary>
public class UITexture : UIWidget
{
	protected Texture _MainTexture = null;
	protected Rect _UvRect = new Rect(0f, 0f, 1f, 1f);

	/// <summary>
	/// The texture shown.
	/// </summary>
	public Texture mainTexture
	{
		get { return _MainTexture; }
		set
		{
			_MainTexture = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// The part of the texture shown, in 0..1 texture coordinates; the whole texture by default.
	/// </summary>
	public Rect uvRect
	{
		get { return _UvRect; }
		set
		{
			_UvRect = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// Takes the size of the shown part of the texture, in pixels, then snaps to whole pixels.
	/// </summary>
	public override void MakePixelPerfect()
	{
		if (_MainTexture != null)
		{
			int w = Mathf.RoundToInt(_MainTexture.width * _UvRect.width);
			int h = Mathf.RoundToInt(_MainTexture.height * _UvRect.height);
			if (w > 0 && h > 0)
			{
				// Both sides come from the texture, so the aspect ratio is taken from it too.
				_Width = w;
				_Height = h;
				if (_KeepAspectRatio != AspectRatioSource.Free)
				{
					_AspectRatio = (float)w / h;
				}
			}
		}
		base.MakePixelPerfect();
	}
}
