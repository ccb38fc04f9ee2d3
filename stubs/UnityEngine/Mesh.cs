// Stand-in for UnityEngine.Mesh: an asset named by bundle type references only (a blank object when loaded).
namespace UnityEngine
{
	public class Mesh : Object
	{
	}
}
