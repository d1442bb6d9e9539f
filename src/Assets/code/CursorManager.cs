/*
 * Arbitrates cursor lock state and cursor texture between any number of requesters, keyed by
 * object. Each request or release rebuilds the result from the whole dictionary. With no requests
 * the cursor is Locked with the default texture, and MouseAvailable reports whether it is anything
 * other than Locked.
 */
using System.Collections.Generic;
using UnityEngine;

public class CursorManager : MonoBehaviour
{
    public Dictionary<object, (bool, Texture2D)> cursorRequestors = new();
    public static CursorManager instance;

    private void OnEnable()
    {
        instance = this;
    }

    public static void SetCursorRequested(object requestor, bool requested, bool fixPos = true, Texture2D reticle = null)
    {
        // Without an active instance the request is dropped, not queued.
        if (instance == null) return;

        if (requested)
            instance.cursorRequestors[requestor] = (fixPos, reticle);
        else
            instance.cursorRequestors.Remove(requestor);

        var appendedLockState = CursorLockMode.Locked;
        Texture2D texture2D = null;
        
        // Any fixPos entry forces Confined and outranks None. Within the winning kind, the last
        // entry enumerated supplies the texture.
        foreach (var kvp in instance.cursorRequestors)
        {
            if (kvp.Value.Item1)
            {
                appendedLockState = CursorLockMode.Confined;
                texture2D = kvp.Value.Item2;
            }
            else if(appendedLockState != CursorLockMode.Confined)
            {
                appendedLockState = CursorLockMode.None;
                texture2D = kvp.Value.Item2;
            }
        }
        // The hotspot is the texture's centre; with no texture it is (0, 0).
        Cursor.SetCursor(texture2D, new Vector2((texture2D?.width ?? 0)/2, (texture2D?.height ?? 0)/2), CursorMode.Auto);
        Cursor.lockState = appendedLockState;
    }

    public static bool MouseAvailable => Cursor.lockState != CursorLockMode.Locked;
}
