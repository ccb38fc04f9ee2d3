// Stand-in for UnityStandardAssets.ImageEffects.Blur: a camera blur effect (settings kept, nothing drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Blur : MonoBehaviour
	{
		public int iterations = 3;
		public float blurSpread = 0.6f;
	}
}
