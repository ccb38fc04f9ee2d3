/*
 * A component holding arrays of materials and textures that switches itself off on Start.
 */
using UnityEngine;

namespace BelviMex.AssetManager
{
	public class LgMaterialHolder : MonoBehaviour
	{

		public Material[] materials;
		public Texture[] textures;

		void Start()
		{
			enabled = false;
		}
	}
}
