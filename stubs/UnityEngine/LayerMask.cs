// Stand-in for UnityEngine.LayerMask: layer names to numbers; the built-in names keep the engine's numbers, project names get 8..31 in order of first use.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
		};
		private static int s_NextLayer = 8;

		/// <summary>The layer number of a name (-1 when all 32 layers are taken).</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			lock (s_Layers)
			{
				int layer;
				if (!s_Layers.TryGetValue(layerName, out layer))
				{
					if (s_NextLayer > 31)
					{
						return -1;
					}
					layer = s_NextLayer++;
					s_Layers[layerName] = layer;
				}
				return layer;
			}
		}
	}
}
