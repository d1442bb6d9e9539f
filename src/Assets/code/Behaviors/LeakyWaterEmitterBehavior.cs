/*
 * Animates water spray from a hole. Each frame it reads the segments of the hole's nearest
 * Holeable and the rendered water heights to decide whether water flows forward, backward or not
 * at all. While leaking, it emits a spray object every sprayDelay seconds and moves and scales
 * each one over sprayDuration. Expired sprays are kept briefly in a per-emitter list and then
 * handed to a static pool that all emitters share.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LeakyWaterEmitterBehavior : MonoBehaviour
{
    public GameObject sprayPrefab;

    /// <summary>
    /// Each entry holds the spray object, its spawn time and its local travel direction.
    /// </summary>
    List<(GameObject, float, Vector3)> sprays = new();
    public float spraySpeed = 3;
    public float sprayDuration = 2.5f;
    public float sprayDelay = 0.15f;

    List<GameObject> recentlyDeadSprays = new();
    static List<GameObject> sprayPool = new();
    float lastSprayTime;

    public int debugLastLeakDir;

    public HoleBehavior hole;
    private void OnEnable()
    {
        hole = GetComponentInParent<HoleBehavior>();
    }

    /// <summary>
    /// Reuses a spray in this order: a recently dead one, which is still active and parented here;
    /// then a pooled one, which is reparented and reactivated; otherwise a new instance.
    /// </summary>
    GameObject GetSpray()
    {
        if (recentlyDeadSprays.Count > 0)
        {
            var go = recentlyDeadSprays[recentlyDeadSprays.Count - 1];
            recentlyDeadSprays.RemoveAt(recentlyDeadSprays.Count - 1);
            return go;
        }
        sprayPool.RemoveAll(go => go == null); // sprays destroyed with their hole or scene stay in the static pool
        if (sprayPool.Count > 0)
        {
            var go = sprayPool[sprayPool.Count - 1];
            sprayPool.RemoveAt(sprayPool.Count - 1);
            go.transform.parent = transform;
            go.SetActive(true);
            return go;
        }
        else
        {
            var go = Instantiate(sprayPrefab);
            go.transform.parent = transform;
            return go;
        }
    }

    void Update()
    {
        int leakDir = 0;

        var nh = hole?.nearestHoleable?.Value;
        // Without a holeable or segments, the method returns before the spray loop, so existing
        // sprays stop moving until data appears.
        if (nh == null) return;
        nh.EnsureSegments();
        if (nh.holeSegments == null) return;
        var segs = nh.holeSegments.Value;

        var wgr = nh.sub.waterRenderer;

        // For floors, exterior above and interior below gives 1, the reverse gives -1, and both
        // exterior gives 0.
        if (nh.isFloor)
        {
            if (segs.x == WaterGrid.SEGMENT_EXTERIOR && segs.y != WaterGrid.SEGMENT_EXTERIOR)
            {
                leakDir = 1;
            }
            if (segs.x != WaterGrid.SEGMENT_EXTERIOR && segs.y == WaterGrid.SEGMENT_EXTERIOR)
            {
                leakDir = -1;
            }
            if (segs.x != WaterGrid.SEGMENT_EXTERIOR && segs.y != WaterGrid.SEGMENT_EXTERIOR)
            {
                // Ok, both inside the segment. Maybe one is empty?
                // how to say which cell within a segment is which?
                var actual = nh.pos;
                // When both sides are interior, it leaks forward if the rendered water height at
                // the cell is above 0 or if either lookup fails.
                if (wgr.cellToFloorPos.TryGetValue(actual, out var actualFloorPos) && wgr.floorToRenderedHeight.TryGetValue(actualFloorPos, out var actualFloorHeight))
                {
                    if (actualFloorHeight > 0)
                    {
                        leakDir = 1;
                    }
                }
                else leakDir = 1;
            }
        }
        else
        {
            // If either side is exterior, these defaults are never overwritten, and
            // 9998.CompareTo(9999) yields -1.
            float bayH = 9998, otherH = 9999;
            var skip = false;

            if (segs.x != WaterGrid.SEGMENT_EXTERIOR && segs.y != WaterGrid.SEGMENT_EXTERIOR)
            {
                if (wgr.cellToFloorPos.TryGetValue(nh.pos, out var fp) && wgr.floorToRenderedHeight.TryGetValue(fp, out var fh)) bayH = fp.y + fh;
                if (wgr.cellToFloorPos.TryGetValue(nh.otherPos, out fp) && wgr.floorToRenderedHeight.TryGetValue(fp, out fh)) otherH = fp.y + fh;
                // Skips when both water surfaces cover the whole cell height (top at pos.y + 1) or
                // both sit at or below its bottom, so there is no level difference across the
                // wall.
                if (bayH >= nh.pos.y + 1 && otherH >= nh.pos.y + 1) skip = true;
                if (bayH <= nh.pos.y && otherH <= nh.pos.y) skip = true;
            }

            if (!skip)
            {
                // CompareTo gives 1, 0 or -1; a bay height of 3.4 against 2.1 gives 1, which
                // sprays forward, and equal heights give no leak.
                leakDir = bayH.CompareTo(otherH);
            }
        }

        debugLastLeakDir = leakDir;

        var shouldLeak = leakDir != 0;

        // normal spray update
        for (int i = 0; i < sprays.Count; i++)
        {
            var (spray, sprayTime, forward) = sprays[i];
            // Normalised age from 0 to 1.
            var dt = Mathf.Clamp01((Time.time - sprayTime) / sprayDuration);

            if (dt >= 1)
            {
                // Dead sprays stay active but are hidden by a zero scale until they are reused or
                // pooled.
                spray.transform.localScale = Vector3.zero;
                recentlyDeadSprays.Add(spray);
                // Decrementing i keeps the loop from skipping the entry that shifts into this
                // slot.
                sprays.RemoveAt(i--);
            }
            else
            {
                // The scale is a triangle over the spray's age: at dt 0.25 it is 0.5, at 0.5 it is
                // 1, and at 0.75 it is 0.5 again.
                spray.transform.localScale = Vector3.one * Mathf.Min(dt * 2, 2 - 2 * dt, 1);
                spray.transform.localPosition += forward * Time.deltaTime * spraySpeed;
            }
        }

        if (shouldLeak)
        {
            if (Time.time - lastSprayTime > sprayDelay)
            {
                lastSprayTime = Time.time;

                // Create spray
                var go = GetSpray();
                go.transform.localPosition = Vector3.zero;
                go.transform.localScale = Vector3.zero;

                var dir = Vector3.forward;
                if (leakDir == -1) dir *= -1;
                // Forward or backward in local space, jittered by up to 0.2 and renormalised; the
                // spray update then moves it along this direction.
                sprays.Add((go, Time.time, (dir + Random.insideUnitSphere * 0.2f).normalized));
            }
        }

        // despawn
        for (int i = recentlyDeadSprays.Count - 1; i >= (shouldLeak ? 5 : 0); i--)
        {
            // While leaking, the loop stops at index 5, so up to five dead sprays stay ready for
            // GetSpray; otherwise every one is deactivated into the shared pool.
            var go = recentlyDeadSprays[i];
            go.SetActive(false);
            sprayPool.Add(go);
            recentlyDeadSprays.RemoveAt(i);
        }
    }

    private void OnDisable()
    {
        // Pooled objects stay parented under this transform; GetSpray reparents them when another
        // emitter takes them.
        foreach (var (spray, _, _) in sprays)
        {
            spray.SetActive(false);
            sprayPool.Add(spray);
        }
        sprays.Clear();
        foreach (var spray in recentlyDeadSprays)
        {
            spray.SetActive(false);
            sprayPool.Add(spray);
        }
        recentlyDeadSprays.Clear();
    }
}
