// Stand-in for Unity's textures, sprites, shaders' globals, GPU buffers, Graphics and Gizmos: plain holders that keep what is set and draw nothing; setting a shader global does nothing (nothing reads them).
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { R8 = 63, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBFloat = 11 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum ComputeBufferType { Default = 0, Structured = 1 }

    public class Texture : Object
    {
        public int width, height;
        public TextureDimension dimension = TextureDimension.Tex2D;
    }

    public class Texture2D : Texture
    {
        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Texture3D : Texture
    {
        public int depth;
        public byte[] pixelData;
        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain) { this.width = width; this.height = height; this.depth = depth; dimension = TextureDimension.Tex3D; }
        /// <summary>
        /// Keeps the data only when it is a byte array, otherwise stores null, and ignores
        /// mipLevel. Unity copies any supported element type into the texture.
        /// </summary>
        public void SetPixelData<T>(T[] data, int mipLevel) => pixelData = data as byte[];
        public void Apply(bool updateMipmaps = true) { }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Both constructors keep only width and height and ignore depth and format. Unity's
        /// RenderTexture keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object { }

    public class Shader : Object
    {
        public static void SetGlobalTexture(string name, Texture value) { }
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalColor(string name, Color value) { }
    }

    public class ComputeBuffer
    {
        public int count, stride;
        public ComputeBuffer(int count, int stride, ComputeBufferType type) { this.count = count; this.stride = stride; }
        /// <summary>
        /// The data is dropped and cannot be read back. Unity copies it into the GPU buffer.
        /// </summary>
        public void SetData<T>(List<T> data) { }
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int computeBufferStartIndex, int count) { }
        public void Release() { }
    }

    public class GraphicsBuffer
    {
        public enum Target { Structured = 16 }
        public int count, stride;
        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; }
        public void SetData<T>(List<T> data) { }
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) { }
        public void Release() { }
    }

    public struct RenderParams
    {
        public Material material;
        public Bounds worldBounds;
        public int layer;
        public ShadowCastingMode shadowCastingMode;
        public RenderParams(Material mat) { material = mat; worldBounds = default; layer = 0; shadowCastingMode = ShadowCastingMode.On; }
    }

    public static class Graphics
    {
        public static void RenderMeshPrimitives(RenderParams rparams, Mesh mesh, int submeshIndex, int instanceCount = 1) { }
    }

    // Static batching merges meshes for drawing; nothing is drawn here, so it is a no-op.
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1 }
    public enum RenderQueue { Geometry = 2000, Transparent = 3000 }
    public enum TextureDimension { Tex2D = 2, Tex3D = 3, Cube = 4 }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { R8G8B8A8_SRGB = 5 }
}
