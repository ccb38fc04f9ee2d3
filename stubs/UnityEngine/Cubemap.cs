// Stand-in for UnityEngine.Cubemap: a six-faced texture (size and format only).
namespace UnityEngine
{
	public class Cubemap : Texture
	{
		internal Cubemap()
		{
		}
	}
}
