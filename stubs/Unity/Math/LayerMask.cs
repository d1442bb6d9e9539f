// Stand-in for UnityEngine's LayerMask (layer names come from a static table).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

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
    }
}
