// Stand-in for UnityEngine.Sprite: a 2D image asset shown by a SpriteRenderer (blank).
namespace UnityEngine
{
	public class Sprite : Object
	{
		internal Sprite()
		{
		}
	}
}
