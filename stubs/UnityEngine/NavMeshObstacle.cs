// Stand-in for UnityEngine.NavMeshObstacle: an obstacle agents steer around (named by bundle type references only).
namespace UnityEngine
{
	public class NavMeshObstacle : Behaviour
	{
	}
}
