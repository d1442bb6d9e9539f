/*
 * Mouse position with negative coordinates shifted by screen size: x = -10 at width 1920 gives
 * 1910.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class MouseFix
{
    public static Vector2 pos
    {
        get
        {
            var pos = Mouse.current.position.ReadValue();
            return new Vector2((pos.x < 0 ? Screen.width : 0) + pos.x, (pos.y < 0 ? Screen.height : 0) + pos.y);
        }
    }
}
