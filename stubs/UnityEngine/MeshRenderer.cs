// Stand-in for UnityEngine.MeshRenderer: draws a mesh (kept, not drawn).
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
