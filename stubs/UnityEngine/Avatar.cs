// Stand-in for UnityEngine.Avatar: an asset named by bundle type references only (a blank object when loaded).
namespace UnityEngine
{
	public class Avatar : Object
	{
	}
}
