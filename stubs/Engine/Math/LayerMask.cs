// Stand-in for the Unity engine: LayerMask and the layer name table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Built-in layers; the project's own layers (its tag manager is not here) take the free
		// user layers 8..31 in the order their names are first asked for.
		static readonly string[] s_Names = new string[32];
		static readonly Dictionary<string, int> s_Layers = new Dictionary<string, int>();

		static LayerMask()
		{
			string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
			for (int i = 0; i < builtIn.Length; i++)
				if (builtIn[i] != null) { s_Names[i] = builtIn[i]; s_Layers[builtIn[i]] = i; }
		}

		int m_Mask;

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (s_Layers)
			{
				if (s_Layers.TryGetValue(layerName, out int layer)) return layer;
				for (int i = 8; i < 32; i++)
				{
					if (s_Names[i] != null) continue;
					s_Names[i] = layerName;
					s_Layers[layerName] = i;
					return i;
				}
				return -1;
			}
		}

		public static string LayerToName(int layer)
		{
			lock (s_Layers) return layer >= 0 && layer < 32 && s_Names[layer] != null ? s_Names[layer] : "";
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
