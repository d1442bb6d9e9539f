// Stand-in for UnityEngine.Camera and Light (and URP's camera data): plain holders; Camera.main and ScreenPointToRay are real.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public RenderTexture targetTexture;
        public static Camera main
        {
            get
            {
                var all = FindAll<Camera>(false).Where(c => c.enabled).ToList();
                // Unity returns null when no enabled camera is tagged MainCamera; this stub then
                // falls back to the first enabled camera of any tag.
                return all.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? all.FirstOrDefault();
            }
        }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * pos.x / pixelWidth - 1f) * t * aspect, (2f * pos.y / pixelHeight - 1f) * t, 1f);
            var tr = transform;
            return new Ray(tr.position + tr.rotation * (local * nearClipPlane), tr.rotation * local);
        }
        /// <summary>
        /// Renders nothing and always reports success. Unity draws the scene into the cubemap and
        /// returns false when that fails.
        /// </summary>
        public bool RenderToCubemap(RenderTexture cubemap) => true;
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) => true;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f, range = 10f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderShadows = true;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}
