// Stand-in for UnityEngine.TerrainCollider: a terrain's physics shape (named by bundle type references only).
namespace UnityEngine
{
	public class TerrainCollider : Collider
	{
	}
}
