/*
 * Represents a networked hole in a sub's hull. On the server, InitHoleServerPreSpawn must run
 * first: it stores the sub id, the hole's position in sub-local space, a grid cell index, a size
 * and the nearest Holeable. InitHoleServer then reads the subId set there and opens a water flow
 * between the two grid segments on either side of that Holeable. Every instance re-registers with
 * SubHoleableTextureUpdater once the sub exists and follows the sub's transform each frame. Repair
 * progress arrives through TickRepair; at full progress the hole leaves its Holeables, closes its
 * flow and destroys itself.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;

public class HoleBehavior : NetworkBehaviour
{
    public readonly SyncVar<int> subId = new();
    public readonly SyncVar<Vector3> subLocalPos = new();
    public readonly SyncVar<Vector3> size = new();
    /// <summary>
    /// Added to the water grid when the hole opens and subtracted with the same magnitude when it
    /// is repaired, so the two adjustments cancel.
    /// </summary>
    public static readonly int FLOW_RATE = 8;
    public readonly SyncList<RenderedSubTile.SubIndex> affectedIndices = new();

    public readonly SyncVar<float> repairProgress = new();
    public readonly SyncVar<Holeable> nearestHoleable = new();
    public readonly SyncVar<Vector3Int> bbl = new();
    /// <summary>
    /// Holeables whose holes lists this hole removes itself from when repair reaches 1.
    /// </summary>
    public List<Holeable> serverHoleables = new();

    private bool initialized = false;
    public Vector3Int debug_Bbl;
    public Renderer weldHint;

    /// <summary>
    /// Set only by InitHoleServer and cleared after the flow is removed, so TickRepair adjusts the
    /// grid only where a flow was opened.
    /// </summary>
    private Vector2Int? holeSegs;
    private Material weldHintMaterial;

    private void OnEnable()
    {
        initialized = false;
        // The copy survives disable and re-enable, so each hole keeps one private weld-hint
        // material and setting its repair progress never affects other holes.
        if (weldHintMaterial == null) // made once
            weldHint.material = weldHintMaterial = Instantiate(weldHint.sharedMaterial);
    }

    private void OnDisable()
    {
        SubHoleableTextureUpdater.GetHoles(subId.Value)?.Remove(this);
        initialized = false;
    }

    private void Update()
    {
        if (!SubBehaviour.idToSub.TryGetValue(subId.Value, out var sub)) return;

        // Registration waits for the first frame in which the sub is known; enable and disable
        // reset the flag, so a re-enabled hole registers again.
        if (!initialized)
        {
            initialized = true;
            SubHoleableTextureUpdater.GetHoles(subId.Value).Add(this); // for some reason this doesnt work in onEnable
        }

        // Recomputed every frame from the sub-local position, so the hole moves with the sub.
        transform.position = sub.transform.localToWorldMatrix.MultiplyPoint(subLocalPos.Value);
        var holeable = nearestHoleable.Value;
        if (holeable != null) // null for floating holes
            transform.rotation = holeable.transform.rotation * (holeable.isFloor ? Quaternion.Euler(90, 0, 0) : Quaternion.identity);

        weldHint.enabled = (PController_Sprayers.me?.ShowWeldingHints ?? false);
        weldHint.material.SetFloat("_RepairProgress", repairProgress.Value);
        debug_Bbl = bbl.Value;
    }

    public void InitHoleServerPreSpawn(Vector3 wp, SubBehaviour sb, Holeable nh)
    {
        subId.Value = sb.id.Value;
        subLocalPos.Value = sb.transform.worldToLocalMatrix.MultiplyPoint(wp);

        // Offset from the water grid's minimum corner, scaled by 8 and floored into a cell index;
        // an x offset of 1.3 gives 10, and -0.05 gives -1.
        var bbl_cpunitsize = (subLocalPos.Value + sb.centerOfMass.Value) - sb.waterGrid.GetMinMax().Item1;
        bbl.Value = new Vector3Int(
            Mathf.FloorToInt(bbl_cpunitsize.x * 8),
            Mathf.FloorToInt(bbl_cpunitsize.y * 8),
            Mathf.FloorToInt(bbl_cpunitsize.z * 8)
        );
        size.Value = new Vector3(0.75f, 0.35f, 0.75f);
        nearestHoleable.Value = nh; // nh can be null: floating holes
    }

    public void InitHoleServer()
    {
        if (!SubBehaviour.idToSub.TryGetValue(subId.Value, out var sub)) return;

        if (nearestHoleable.Value == null)
        {
            // reasons this happens
            // - not handled on floating holes
            return;
        }

        nearestHoleable.Value.EnsureSegments();
        if (nearestHoleable.Value.holeSegments == null)
        {
            // reasons this happens
            // - not handled on walls which are "air onboard"
            return;
        }
        holeSegs = nearestHoleable.Value.holeSegments;

        // Uses the segment pair cached from the Holeable so that repair can later remove exactly
        // this flow.
        sub.waterGrid.AdjustHole(holeSegs.Value.x, holeSegs.Value.y, FLOW_RATE);
    }

    [ServerRpc(RequireOwnership = false)]
    public void TickRepair(float progress)
    {
        // Any client may call this; the sum is clamped, so 0.9 plus 0.25 becomes 1 and triggers
        // removal, and negative input stops at 0.
        repairProgress.Value = Mathf.Clamp01(repairProgress.Value + progress);

        if (repairProgress.Value >= 1)
        {
            foreach (var h in serverHoleables)
            {
                h.holes.Remove(this);
            }

            if (holeSegs != null && SubBehaviour.idToSub.TryGetValue(this.subId.Value, out var sub))
            {
                sub.waterGrid.AdjustHole(holeSegs.Value.x, holeSegs.Value.y, -FLOW_RATE);
                holeSegs = null;
            }
            Destroy(gameObject);
        }
    }
}
