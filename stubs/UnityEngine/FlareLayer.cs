// Stand-in for UnityEngine.FlareLayer: lets a camera draw lens flares (named by bundle type references only).
namespace UnityEngine
{
	public class FlareLayer : Behaviour
	{
	}
}
