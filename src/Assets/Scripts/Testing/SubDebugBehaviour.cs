/*
 * Draws an immediate-mode debug panel for one sub chosen from SubBehaviour.idToSub. Arrow buttons
 * step the selected id through that map's keys, and the rest of the panel reads and tweaks the
 * selected sub. For that sub it gathers holes from every tile's Holeable, totals the water in its
 * water grid, and shows acceleration, linear drag and a radar scan time. The +/- buttons pass
 * small deltas to the sub's own adjust methods. subId and the hole list live in fields between
 * OnSection calls, and everything after the selector is skipped when the id has no sub.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SubDebugBehaviour : CustomDebugSection
{
    /// <summary>
    /// A value of -1 marks the hole list as needing a rebuild; the selector buttons and the hole
    /// row set it back to -1.
    /// </summary>
    private float lastHoleableRefresh = -1f;
    /// <summary>
    /// Kept as a field so the same list is cleared and refilled instead of being allocated on each
    /// draw.
    /// </summary>
    private List<HoleBehavior> holes = new List<HoleBehavior>();

    /// <summary>
    /// Starts at 0, so until a sub with id 0 exists or the user steps to another id, only the
    /// selector row is drawn.
    /// </summary>
    private int subId;

    public override void OnSection()
    {
        using (var _ = new DebugMenu.Horizontal())
        {
            // Finds the keys on either side of subId in key enumeration order. For keys 3, 5, 9:
            // subId 5 gives previous 3 and next 9. subId 9 gives next 3, because next keeps its
            // first-key default. subId 3 leaves previous at 0. An id that is not in the keys makes
            // previous the last key and next the first.
            var previous = 0;
            var next = SubBehaviour.idToSub.Keys.ElementAtOrDefault(0);
            var foundNext = false;
            foreach (var key in SubBehaviour.idToSub.Keys)
            {
                if (foundNext)
                {
                    next = key;
                    break;
                }
                if (key == subId)
                {
                    foundNext = true;
                }
                else
                {
                    previous = key;
                }
            }
            if (GUILayout.Button("<", GUILayout.Width(30)))
            {
                subId = previous;
                // Resetting the marker makes the next draw rebuild the hole list for the newly
                // selected sub.
                lastHoleableRefresh = -1;
            }
            if (SubBehaviour.idToSub.TryGetValue(subId, out var sub))
            {
                GUILayout.Label($"subId={subId} {sub.debug_label.Value}", GUILayout.Width(200));
            }
            else
            {
                GUILayout.Label($"subId={subId}", GUILayout.Width(200));
            }
            if (GUILayout.Button(">", GUILayout.Width(30)))
            {
                subId = next;
                lastHoleableRefresh = -1;
            }
        }


        // Ends the section here when the selected id has no sub, so none of the sub-specific rows
        // below are drawn.
        if (!SubBehaviour.idToSub.TryGetValue(subId, out var behaviour))
        {
            return;
        }

        // Rebuilds when the marker is the -1 sentinel or more than 3 seconds older than Time.time.
        if (lastHoleableRefresh == -1f || Time.time - lastHoleableRefresh > 3f)
        {
            // Clearing first keeps holes from an earlier sub or an earlier scan from piling up.
            holes.Clear();
            foreach (var tile in behaviour.tiler.allTiles)
            {
                // Tiles without a Holeable component add nothing to the list.
                if (tile.TryGetComponent(out Holeable holeable))
                {
                    foreach (var hole in holeable.holes)
                    {
                        holes.Add(hole);
                    }
                }
            }
        }

        using (var _ = new DebugMenu.Horizontal())
        {
            GUILayout.Label($"Hole count: {holes.Count}", GUILayout.Width(200));
            // The && short-circuits, so the fix button is drawn only when at least one hole was
            // found.
            if (holes.Count > 0 && GUILayout.Button("fix all"))
            {
                foreach (var hole in holes)
                {
                    hole.TickRepair(1);
                }
            }
            lastHoleableRefresh = -1;
        }

        GUILayout.Label(
            $"Water tick: {behaviour.waterGrid.waterTickCount}"
        );

        var total = 0;
        var totalCurrent = 0;
        foreach (var segment in behaviour.waterGrid.segments)
        {
            // Capacity is each segment's volume times the per-cell maximum. For example, volumes 2
            // and 3 with a maximum of 40 give a total of 200, and 50 units of water then show as
            // 25%.
            total += segment.volume * WaterGrid.MAX_PER_CELL;
            totalCurrent += segment.water;
        }
        using (var _ = new DebugMenu.Horizontal())
        {
            GUILayout.Label(
                $"Water: {totalCurrent} / {total} = {Mathf.RoundToInt(100f * totalCurrent / total)}%",
                GUILayout.Width(200)
            );

            // Only let the controller drain the water, to avoid
            // multiple clients fighting.
            if (behaviour.IsController)
            {
                if (GUILayout.Button("Drain"))
                {
                    foreach (var segment in behaviour.waterGrid.segments)
                    {
                        segment.water = 0;
                        segment.waterDirty = true;
                    }
                }
            }
        }

        GUILayout.Label("Acceleration:");
        using (var _ = new DebugMenu.Horizontal())
        {
            // Only a clicked button sets delta, and a later button in the row overwrites an
            // earlier one. A zero delta skips the adjust call entirely.
            var delta = Vector3.zero;
            var current = behaviour.physics.acceleration;

            // Shows one decimal: 1.234 becomes RoundToInt(12.34) = 12, then 12 / 10f = 1.2.
            GUILayout.Label($"X: {(Mathf.RoundToInt(10 * current.x) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(-0.1f, 0, 0);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0.1f, 0, 0);
            }

            GUILayout.Label($", Y: {(Mathf.RoundToInt(10 * current.y) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(0, -0.1f, 0);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0.1f, 0);
            }

            GUILayout.Label($", Z: {(Mathf.RoundToInt(10 * current.z) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0, -0.1f);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0, 0.1f);
            }
            if (delta != Vector3.zero)
            {
                behaviour.physics.DEBUG_AdjustAccel(delta);
            }
        }

        GUILayout.Label("Linear Drag:");
        using (var _ = new DebugMenu.Horizontal())
        {
            // Drag moves in steps of 0.05, which is finer than the one-decimal label, so a single
            // click may leave the shown number unchanged.
            var delta = Vector3.zero;
            var current = behaviour.physics.linearDrag;

            GUILayout.Label($"X: {(Mathf.RoundToInt(10 * current.x) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(-0.05f, 0, 0);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0.05f, 0, 0);
            }

            GUILayout.Label($", Y: {(Mathf.RoundToInt(10 * current.y) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(0, -0.05f, 0);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0.05f, 0);
            }

            GUILayout.Label($", Z: {(Mathf.RoundToInt(10 * current.z) / 10f)}", GUILayout.Width(50));
            if (GUILayout.Button("-", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0, -0.05f);
            }
            if (GUILayout.Button("+", GUILayout.Width(20)))
            {
                delta = new Vector3(0, 0, 0.05f);
            }
            if (delta != Vector3.zero)
            {
                behaviour.physics.DEBUG_AdjustDrag(delta);
            }
        }

        // The scan-time row appears only when tile 6 exists and has a
        // Prototype_RadarCamCubemapExtras among its children; otherwise nothing more is drawn.
        if (behaviour.tiler.TryGetTile(6, out var radar))
        {
            var camOffsets = radar.GetComponentInChildren<Prototype_RadarCamCubemapExtras>();
            if (camOffsets != null)
            {
                using (var _ = new DebugMenu.Horizontal())
                {
                    // Rounds to two decimals: 1.237 becomes RoundToInt(123.7) = 124, then 1.24.
                    // Each button shifts the value by 0.1.
                    GUILayout.Label($"Scan time: {Mathf.RoundToInt(camOffsets.scanTimeS.Value * 100f) / 100f}", GUILayout.Width(120));
                    if (GUILayout.Button("-", GUILayout.Width(20)))
                    {
                        camOffsets.OffsetScanTime(-0.1f);
                    }
                    if (GUILayout.Button("+", GUILayout.Width(20)))
                    {
                        camOffsets.OffsetScanTime(0.1f);
                    }
                }
            }
        }
    }
}
