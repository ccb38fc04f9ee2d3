/*
 * An empty Unity component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace BelviMex.AssetManager
{
	public class LgAtlasHolder : MonoBehaviour {}
}
