// Stand-in for the Unity Input System: named actions and the mouse, driven by host/ and tests through stand-in-only calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static InputActionAsset asset;
        public static InputActionAsset actions => asset ??= new InputActionAsset();
        internal static void ResetInput() { asset = null; Mouse.current = new Mouse(); }
    }

    public class InputActionAsset
    {
        readonly Dictionary<string, InputAction> map = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (!map.TryGetValue(actionNameOrId, out var a)) map[actionNameOrId] = a = new InputAction();
            return a;
        }
    }

    public class InputAction
    {
        bool pressed;
        int pressFrame = -1, releaseFrame = -1, valueFrame = -1;
        object value;

        public bool IsPressed() => pressed;
        public bool WasPressedThisFrame() => pressFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releaseFrame == Time.frameCount;
        public bool triggered => WasPressedThisFrame() || valueFrame == Time.frameCount;
        public T ReadValue<T>() where T : struct
        {
            if (value is T t) return t;
            object v = typeof(T) == typeof(float) ? (pressed ? 1f : 0f) : typeof(T) == typeof(bool) ? (object)pressed : default(T);
            return (T)v;
        }

        // Stand-in-only: what a key, button or stick does to the action; edges are seen in the next frame.
        public void Press()
        {
            if (pressed) return;
            pressed = true;
            pressFrame = Time.frameCount + 1;
        }
        public void Release()
        {
            if (!pressed) return;
            pressed = false;
            releaseFrame = Time.frameCount + 1;
        }
        public void SetValue(object newValue)
        {
            value = newValue;
            valueFrame = Time.frameCount + 1;
        }
    }

    public class Vector2Control
    {
        Vector2 value;
        int frame = -1;
        readonly bool perFrame;
        internal Vector2Control(bool perFrame) { this.perFrame = perFrame; }
        public Vector2 ReadValue() => !perFrame || frame == Time.frameCount ? value : Vector2.zero;
        // Stand-in-only: sets the control's value (a delta lasts the next frame).
        public void Set(Vector2 v) { value = v; frame = Time.frameCount + 1; }
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control(false);
        public Vector2Control delta { get; } = new Vector2Control(true);
        // Stand-in-only: moves the pointer; the move is the next frame's delta.
        public void MoveTo(Vector2 p)
        {
            delta.Set(p - position.ReadValue());
            position.Set(p);
        }
    }
}
