/*
 * Keeps a static list of enabled teleport markers, added on enable and removed on disable, which
 * DebugMenu lists as "Spot" buttons.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

public class DebugTPTarget : MonoBehaviour
{
    private void OnEnable()
    {
        targets.Add(this);
    }
    private void OnDisable()
    {
        targets.Remove(this);
    }

    public static List<DebugTPTarget> targets = new();
}
