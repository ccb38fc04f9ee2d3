// Stand-in for UnityStandardAssets.ImageEffects.Bloom: a camera glow effect (settings kept, nothing drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Bloom : MonoBehaviour
	{
		public float bloomIntensity = 0.5f;
	}
}
