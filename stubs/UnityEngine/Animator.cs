// Stand-in for UnityEngine.Animator: plays animation state machines (no member is called; named by bundle type references).
namespace UnityEngine
{
	public class Animator : Behaviour
	{
	}
}
