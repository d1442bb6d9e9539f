// Stand-in for UnityEngine's LayerMask (layer names come from a static table; unknown names get the next free layer).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly object gate = new object();
        static readonly string[] names = new string[32];
        static LayerMask() => StandInResetLayers();

        // Stand-in only: restore Unity's built-in layer names and forget the rest.
        public static void StandInResetLayers()
        {
            lock (gate)
            {
                Array.Clear(names, 0, names.Length);
                names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast";
                names[4] = "Water"; names[5] = "UI";
            }
        }

        // Stand-in only: name a layer explicitly (null clears it).
        public static void StandInSetLayerName(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            lock (gate)
            {
                if (name != null)
                    for (int i = 0; i < 32; i++) if (names[i] == name) names[i] = null;
                names[layer] = name;
            }
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31) return "";
            lock (gate) return names[layer] ?? "";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (gate)
            {
                for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
                for (int i = 6; i < 32; i++) if (names[i] == null) { names[i] = layerName; return i; }
                if (names[3] == null) { names[3] = layerName; return 3; }
                return -1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
