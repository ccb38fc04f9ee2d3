// Stand-in for UnityEngine.Projector: projects a material onto the scene (named by bundle type references only).
namespace UnityEngine
{
	public class Projector : Behaviour
	{
	}
}
