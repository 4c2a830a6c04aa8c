// Stand-in for the engine's LayerMask: an int bit mask and the layer-name table the host fills.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static Dictionary<string, int> layers = new Dictionary<string, int>();

		public int value;

		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { LayerMask m; m.value = v; return m; }

		public static int NameToLayer(string name) { int l; return layers.TryGetValue(name, out l) ? l : -1; }
		public static void SetLayerName(int layer, string name) { layers[name] = layer; }
	}
}
