// Stand-in for UnityEngine.ParticleSystemRenderer: draws a particle system (named by bundle type references only).
namespace UnityEngine
{
	public class ParticleSystemRenderer : Renderer
	{
	}
}
