// Stand-in for NGUI's UIInput: a text entry field; keeps the text typed or set.
using UnityEngine;

/// <summary>
/// A field the player types into. value is its text; text is the older name of the same thing.
/// </summary>
public class UIInput : MonoBehaviour
{
	protected string _Value = "";

	/// <summary>
	/// The field's text. Null is kept as an empty string.
	/// </summary>
	public string value
	{
		get { return _Value; }
		set { _Value = value ?? ""; }
	}

	/// <summary>
	/// Same as value.
	/// </summary>
	public string text
	{
		get { return value; }
		set { this.value = value; }
	}
}
