// Stand-in for UnityEngine.RenderTexture: a texture a camera draws into (size only).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		internal RenderTexture()
		{
		}
	}
}
