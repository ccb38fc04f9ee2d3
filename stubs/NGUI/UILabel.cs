// Stand-in for NGUI's UILabel: a text widget; keeps its text, font size, line limit and effect (nothing is drawn).
using UnityEngine;

/// <summary>
/// A widget that shows text. The text and its settings are kept and read back; the size is the
/// widget's as set (the stand-in measures no glyphs).
/// </summary>
public class UILabel : UIWidget
{
	/// <summary>
	/// Drawn effect behind the glyphs.
	/// </summary>
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	#region Fields

	protected string _Text = "";
	protected int _FontSize = 16;
	protected int _MaxLineCount = 0;
	protected bool _bSupportEncoding = true;
	protected Effect _EffectStyle = Effect.None;
	protected Vector2 _EffectDistance = Vector2.one;

	#endregion

	#region Properties

	/// <summary>
	/// The text shown. Null is kept as an empty string.
	/// </summary>
	public string text
	{
		get { return _Text; }
		set
		{
			_Text = value ?? "";
			_bChanged = true;
		}
	}

	public int fontSize
	{
		get { return _FontSize; }
		set
		{
			_FontSize = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// Most lines shown; 0 means no limit.
	/// </summary>
	public int maxLineCount
	{
		get { return _MaxLineCount; }
		set
		{
			_MaxLineCount = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// Whether colour codes in the text are read as codes rather than shown.
	/// </summary>
	public bool supportEncoding
	{
		get { return _bSupportEncoding; }
		set
		{
			_bSupportEncoding = value;
			_bChanged = true;
		}
	}

	public Effect effectStyle
	{
		get { return _EffectStyle; }
		set
		{
			_EffectStyle = value;
			_bChanged = true;
		}
	}

	/// <summary>
	/// How far, in pixels, the shadow or outline reaches from the glyphs.
	/// </summary>
	public Vector2 effectDistance
	{
		get { return _EffectDistance; }
		set
		{
			_EffectDistance = value;
			_bChanged = true;
		}
	}

	#endregion
}
