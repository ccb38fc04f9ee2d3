// Stand-in for NGUI's UISprite: a widget showing one named sprite of an atlas; keeps the sprite name (nothing is drawn).
/// <summary>
/// A widget that shows a sprite, chosen by name from its atlas. The name is kept and read back.
/// </summary>
public class UISprite : UIWidget
{
	protected string _SpriteName = null;

	/// <summary>
	/// Name of the sprite shown.
	/// </summary>
	public string spriteName
	{
		get { return _SpriteName; }
		set
		{
			_SpriteName = value;
			_bChanged = true;
		}
	}
}
