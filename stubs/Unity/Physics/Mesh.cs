// Stand-in for UnityEngine.Mesh, TEMPORARY (only the bounds MeshCollider reads): delete when the rendering stand-in's Mesh lands.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds;
    }
}
