// Stand-in for UnityEngine's Renderer and Material: plain holders; a material keeps every value set on it so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Material(Material source) { name = source.name; values = new Dictionary<string, object>(source.values); }
        public Material() { name = "Material"; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string id, Color value) => values[id] = value;
        public Color GetColor(string id) => values.TryGetValue(id, out var v) ? (Color)v : Color.white;
        public void SetFloat(string id, float value) => values[id] = value;
        public float GetFloat(string id) => values.TryGetValue(id, out var v) ? (float)v : 0f;
        public void SetInt(string id, int value) => values[id] = value;
        public int GetInt(string id) => values.TryGetValue(id, out var v) ? (int)v : 0;
        public void SetVector(string id, Vector4 value) => values[id] = value;
        public Vector4 GetVector(string id) => values.TryGetValue(id, out var v) ? (Vector4)v : Vector4.zero;
    }

    public class Renderer : Component
    {
        List<Material> shared = new List<Material> { new Material() };
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared.Count > 0 ? shared[0] : null; set { if (shared.Count == 0) shared.Add(value); else shared[0] = value; } }
        public Material material
        {
            get
            {
                if (shared.Count > 0 && shared[0] != null && !shared[0].name.EndsWith("(Instance)")) shared[0] = new Material(shared[0]) { name = shared[0].name + " (Instance)" };
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
        public Material[] sharedMaterials { get => shared.ToArray(); set => shared = new List<Material>(value); }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(shared); }
        public void SetSharedMaterials(List<Material> m) => shared = new List<Material>(m);
    }
}
