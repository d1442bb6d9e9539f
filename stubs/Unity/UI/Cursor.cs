// Stand-in for UnityEngine.Cursor: keeps the lock state set on it (back to None on Engine.Reset).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto }

    public static class Cursor
    {
        static Cursor() => Engine.onReset += () => lockState = CursorLockMode.None;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
