/*
 * A sub tile that can receive holes. It keeps a synced list of holes and, in Update, lazily finds
 * its sub. It then switches its renderers to per-sub material copies and turns off its solid
 * colliders once the hole count reaches destroyCutoff. It also pushes the sub's hole-map texture
 * and grid bounds into those materials at most once per sub per frame. EnsureSegments computes,
 * and caches, the grid cell the holed surface belongs to, the cell across it, and the water
 * segment ids on both sides.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Holeable : NetworkBehaviour
{
    public readonly SyncList<HoleBehavior> holes = new();
    List<Renderer> allRenderers = new();
    public bool isFloor;
    public static readonly int MAX_HOLES = 16;
    public int debug_holeCount;
    List<Collider> colliders = new();
    /// <summary>
    /// With the default of 2, the second hole disables the colliders and removing one re-enables
    /// them.
    /// </summary>
    public int destroyCutoff = 2;

    [HideInInspector] public SubBehaviour sub;
    [HideInInspector] public RenderedSubTile renderedSubTile;

    private Dictionary<Material, Material> matCache;
    /// <summary>
    /// Kept so OnDisable unsubscribes the same delegate that OnEnable added.
    /// </summary>
    private SyncList<HoleBehavior>.SyncListChanged onHolesChange;

    private void OnEnable()
    {
        renderedSubTile = GetComponent<RenderedSubTile>();
        GetComponentsInChildren(true, allRenderers);
        GetComponentsInChildren(true, colliders);
        holes.OnChange += onHolesChange = (op, index, oldItem, newItem, asServer) =>
        {
            var sid = renderedSubTile.subId.Value;
        };
    }

    private void OnDisable()
    {
        holes.OnChange -= onHolesChange;
    }

    public void AddHole(HoleBehavior hole)
    {
        // Only a controlling instance modifies the synced list; any other caller just gets an
        // error logged.
        if (!IsController)
        {
            Debug.LogError("AddHole can only be called on the server.");
            return;
        }
        holes.Add(hole);
    }


    // We need one material per sub for each type of tile that can be holed
    // why? because with this, we can set per-material the current sub's hole map w/o flashing the holemap of other subs
    // Hopefully there are no memory leaks here from these materials? They're deleted when the scene is reloaded i think
    private static Dictionary<int, Dictionary<Material, Material>> subMaterialCaches = new();
    /// <summary>
    /// Keyed by sub id; lets the first Holeable of a sub in each frame update all of that sub's
    /// materials for everyone.
    /// </summary>
    private static Dictionary<int, int> subToLastMatUpdateFrame = new();

    void UpdateMaterialProperties()
    {
        // Don't update material properties if it was already updated in this frame
        if (subToLastMatUpdateFrame.TryGetValue(sub.id.Value, out var subLastUpdate) && subLastUpdate >= Time.frameCount) return;
        subToLastMatUpdateFrame[sub.id.Value] = Time.frameCount;

        // Update material for that sub
        var holeMap = SubHoleableTextureUpdater.Get(sub.id.Value);
        sub.dbg_HoleMap = holeMap;
        if (subMaterialCaches.TryGetValue(sub.id.Value, out var dict))
        {
            foreach (var v in dict.Values)
            {
                v.SetTexture("_HoleMap", holeMap);
                v.SetMatrix("_SubWorldToLocal", sub.transform.worldToLocalMatrix);
                var (bl, tr) = sub.waterGrid.GetMinMax();
                // Grid minimum minus centre of mass, the same sub-local frame HoleBehavior uses
                // when it turns a position into a grid cell index.
                v.SetVector("_SubBLL", new Vector3(bl.x, bl.y, bl.z) - sub.centerOfMass.Value);
                var delta = tr - bl;
                v.SetVector("_SubHoleTexSize", new Vector3(delta.x, delta.y, delta.z));
            }
        }
    }

    private void Update()
    {
        if (!Initialize()) return;

        var shouldBeDestroyed = holes.Count >= destroyCutoff;
        // Colliders are touched only when the broken state changes, not every frame.
        if (shouldBeDestroyed != lastIsBroken)
        {
            lastIsBroken = shouldBeDestroyed;
            // enable/disable collider
            foreach (var c in colliders)
            {
                if (c.isTrigger) continue; // dont mess with the floating holes' triggers
                c.enabled = !shouldBeDestroyed;
            }
        }

        UpdateMaterialProperties();
    }

    bool lastIsBroken = false;

    public bool initialized;
    /// <summary>
    /// Returns false until both the parent sub and the per-sub material cache are available; the
    /// cache maps each shared material to one copy that all Holeables of that sub reuse.
    /// </summary>
    private bool Initialize()
    {
        if (sub == null)
        {
            sub = GetComponentInParent<SubBehaviour>();
            if (sub == null) return false;
        }

        if (matCache == null && renderedSubTile.Sub)
        {
            if (!subMaterialCaches.TryGetValue(renderedSubTile.Sub.id.Value, out matCache))
            {
                matCache = subMaterialCaches[renderedSubTile.Sub.id.Value] = new();
            }
        }
        if (matCache == null) return false;

        if (!initialized)
        {
            initialized = true;
            foreach (var r in allRenderers)
            {
                if (!matCache.TryGetValue(r.sharedMaterial, out var mat))
                {
                    mat = matCache[r.sharedMaterial] = Instantiate(r.sharedMaterial);
                }
                r.material = mat; // triggers instancing. Wastes memory? whatever
            }
        }

        return true;
    }

    public Vector3Int pos;
    public Vector3Int otherPos;
    public Vector2Int? holeSegments;
    /// <summary>
    /// The instance form uses no offset and caches its results in the pos, otherPos and
    /// holeSegments fields.
    /// </summary>
    public void EnsureSegments() { EnsureSegments(ref holeSegments, ref pos, ref otherPos, renderedSubTile, Vector3Int.zero); }
    public static void EnsureSegments(ref Vector2Int? segments, ref Vector3Int pos, ref Vector3Int otherPos, RenderedSubTile subTile) { EnsureSegments(ref segments, ref pos, ref otherPos, subTile, Vector3Int.zero); }
    public static void EnsureSegments(ref Vector2Int? segments, ref Vector3Int pos, ref Vector3Int otherPos, RenderedSubTile subTile, Vector3Int offset)
    {
        // Only a non-null result is cached, so tiles without a definition or flags are retried on
        // each call.
        if (segments != null) return;
        if (!SubTileDefinition.TryGet(subTile.typeId.Value, out var def) || def.offsetFlags.Count <= 0) return;

        if (def.offsetFlags.Count > 1) Debug.LogWarning("Hole in def with more than one flag! The hole might be on the wrong surface! " + subTile.name);

        var rot = (SubTiler.TilerPiece.TilePieceRotation)subTile.effectiveRot.Value;
        var (fwd, right, _) = SubTiler.RotToFwdRightAngle(rot);
        var lcp = subTile.localPos.Value + offset;
        var op = def.offsetFlags[0].p;
        // Rotates the first flag's offset into sub space; with lcp (4,1,2), op (1,0,2), right
        // (1,0,0) and fwd (0,0,1), pos becomes (5,1,4).
        pos = lcp + op.x * right + op.z * fwd + op.y * Vector3Int.up;
        otherPos = pos;
        var flags = def.offsetFlags[0].flags;
        // A floor separates the cell from the one below it; wall flags pick the neighbour along
        // the tile's rotated forward or right axis.
        if ((flags & WaterGrid.FLAG_FLOOR) != 0)
        {
            otherPos = pos + Vector3Int.down;
        }
        else if ((flags & WaterGrid.FLAG_WALL_F) != 0)
        {
            if (rot == 0) otherPos = pos + Vector3Int.forward;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.XPlus) otherPos = pos + Vector3Int.right;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.ZMinus) otherPos = pos + Vector3Int.back;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.XMinus) otherPos = pos + Vector3Int.left;
        }
        else if ((flags & WaterGrid.FLAG_WALL_R) != 0)
        {
            if (rot == 0) otherPos = pos + Vector3Int.right;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.XPlus) otherPos = pos + Vector3Int.back;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.ZMinus) otherPos = pos + Vector3Int.left;
            if (rot == SubTiler.TilerPiece.TilePieceRotation.XMinus) otherPos = pos + Vector3Int.forward;
        }
        else Debug.LogError("Hole in tile with no wall/floor?");

        var seg1 = WaterGrid.SEGMENT_EXTERIOR;
        var seg2 = WaterGrid.SEGMENT_EXTERIOR;
        var dict = subTile.Sub.waterGrid.tileToSegmentId;
        if (otherPos != pos)// == outside
        {
            // Cells absent from the segment map count as exterior; if no neighbour was found, both
            // ends stay exterior.
            if (!dict.TryGetValue(pos, out seg1)) seg1 = WaterGrid.SEGMENT_EXTERIOR;
            if (!dict.TryGetValue(otherPos, out seg2)) seg2 = WaterGrid.SEGMENT_EXTERIOR;
        }

        // x is the surface's own cell segment and y the neighbour's, the order the leak and flow
        // code relies on.
        segments = new Vector2Int(seg1, seg2);
    }
}
