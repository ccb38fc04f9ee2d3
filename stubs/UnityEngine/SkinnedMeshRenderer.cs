// Stand-in for UnityEngine.SkinnedMeshRenderer: draws a skinned mesh (kept, not drawn).
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
