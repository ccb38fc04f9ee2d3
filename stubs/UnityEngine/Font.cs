// Stand-in for UnityEngine.Font: an asset named by bundle type references only (a blank object when loaded).
namespace UnityEngine
{
	public class Font : Object
	{
	}
}
