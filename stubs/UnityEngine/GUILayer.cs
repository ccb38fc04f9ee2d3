// Stand-in for UnityEngine.GUILayer: lets a camera draw GUIText/GUITexture (named by bundle type references only).
namespace UnityEngine
{
	public class GUILayer : Behaviour
	{
	}
}
