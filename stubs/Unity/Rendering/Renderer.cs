// Stand-in for UnityEngine's Renderer, Material, Mesh, MeshFilter and the mesh renderers: plain holders; a material keeps every value set on it so it can be read back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object, ICloneable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        public Material(Material source) { name = source.name; shader = source.shader; renderQueue = source.renderQueue; values = new Dictionary<string, object>(source.values); }
        public Material(Shader shader) { name = "Material"; this.shader = shader; }
        public Material() : this(new Shader { name = "Universal Render Pipeline/Lit" }) { }
        public object Clone() => new Material(this) { name = name + "(Clone)" };
        T Get<T>(string id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string id, Color value) => values[id] = value;
        public Color GetColor(string id) => Get(id, Color.white);
        public void SetFloat(string id, float value) => values[id] = value;
        public float GetFloat(string id) => Get(id, 0f);
        /// <summary>
        /// The value is stored as an int, which GetFloat does not match, so reading it back gives
        /// 0. Unity keeps integer properties as floats, so GetFloat returns the number.
        /// </summary>
        public void SetInt(string id, int value) => values[id] = value;
        /// <summary>
        /// The value is stored as a Vector4, so GetColor for the same id does not match it and
        /// gives white. In Unity, colors and vectors share one storage, so each reads the other's
        /// value.
        /// </summary>
        public void SetVector(string id, Vector4 value) => values[id] = value;
        public void SetMatrix(string id, Matrix4x4 value) => values[id] = value;
        public void SetTexture(string id, Texture value) => values[id] = value;
        public void SetBuffer(string id, ComputeBuffer value) => values[id] = value;
        public void SetBuffer(string id, GraphicsBuffer value) => values[id] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] List<Material> shared = new List<Material> { new Material() };
        [SerializeField] bool isEnabled = true;
        [SerializeField] Bounds? boundsOverride;
        public bool enabled { get => isEnabled; set => isEnabled = value; }
        public Material sharedMaterial { get => shared.Count > 0 ? shared[0] : null; set { if (shared.Count == 0) shared.Add(value); else shared[0] = value; } }
        public Material material { get { Instances(); return sharedMaterial; } set => sharedMaterial = value; }
        public Material[] sharedMaterials { get => shared.ToArray(); set => shared = new List<Material>(value); }
        public Material[] materials { get { Instances(); return shared.ToArray(); } set => shared = new List<Material>(value); }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(shared); }
        public void SetSharedMaterials(List<Material> m) => shared = new List<Material>(m);
        public void GetMaterials(List<Material> m) { Instances(); GetSharedMaterials(m); }
        public void SetMaterials(List<Material> m) => SetSharedMaterials(m);
        void Instances()
        {
            for (int i = 0; i < shared.Count; i++)
                if (shared[i] != null && !shared[i].name.EndsWith("(Instance)")) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
        }
        protected virtual Bounds? LocalBounds => TryGetComponent(out MeshFilter f) && f.sharedMesh != null ? f.sharedMesh.bounds : (Bounds?)null;
        public Bounds bounds
        {
            get
            {
                if (boundsOverride.HasValue) return boundsOverride.Value;
                var local = LocalBounds;
                if (!local.HasValue) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(local.Value.min), Vector3.zero);
                var (min, max) = (local.Value.min, local.Value.max);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return b;
            }
            set => boundsOverride = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        [SerializeField] Bounds? local;
        public Bounds localBounds { get => local ?? (sharedMesh != null ? sharedMesh.bounds : default); set => local = value; }
        protected override Bounds? LocalBounds => localBounds;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }
}
