// Stand-in for NGUI's UIProgressBar: a bar with a 0..1 value; keeps the value (nothing is drawn).
using UnityEngine;

/// <summary>
/// A bar that shows how far something has got, as a value from 0 (empty) to 1 (full).
/// </summary>
public class UIProgressBar : MonoBehaviour
{
	protected float _Value = 1f;

	/// <summary>
	/// The bar's value, kept within 0..1.
	/// </summary>
	public float value
	{
		get { return _Value; }
		set { _Value = Mathf.Clamp01(value); }
	}
}
