// Stand-in for UnityEngine.MeshFilter: holds an object's mesh (named by bundle type references only).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
	}
}
