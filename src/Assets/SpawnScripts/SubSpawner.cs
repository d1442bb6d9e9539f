/*
 * Places a sub built from a list of tile pieces. In the editor it draws wireframe outlines of
 * every piece, recursing through grid pieces and nested tiles, and highlights selected and hovered
 * root pieces. In play, the controlling client waits createDelay seconds, spawns the sub prefab
 * once with these settings, then cuts holes in the tiles nearest each initialHoles marker and
 * destroys the spawner.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;
using static SubTiler;

[ExecuteAlways]
public class SubSpawner : NetworkBehaviour {
    [System.NonSerialized, HideInInspector]
    public HashSet<int> debug_selectedIxs;
    [System.NonSerialized, HideInInspector]
    public int debug_hoveredI;

    public static readonly int ID_GRID = -1;

    public GameObject subPrefab;
    public Vector3Int interiorStart;
    public bool isPlayerSub;
    public string debug_label;

    [HideInInspector]
    public List<TilerPiece> pieces;
    public Vector3 centerOfMass;

    [SerializeReference]
    public List<SubTileData> selectedRowData;

    public float createDelay;
    private float enableTime;
    private bool created;

    public List<Transform> initialHoles;

    /// <summary>
    /// Maps a sub-local point into world space; only lossyScale.x is applied, so scale is treated
    /// as uniform.
    /// </summary>
    private void DrawLine(Vector3 a, Vector3 b, Color c) {
        var scale = transform.lossyScale;
        var pos = transform.position;
        Debug.DrawLine(transform.rotation * (a * scale.x) + pos, transform.rotation * b * scale.x + pos, c);
    }

    /// <summary>
    /// Draws bars+1 lines along each axis across the rectangle center ± fwd ± right; with bars =
    /// 10, lerp runs -1, -0.8, … 1.
    /// </summary>
    private void DebugDrawRect(Vector3 center, Vector3 fwd, Vector3 right, Color c, int bars = 10) {
        for (var i = 0; i <= bars; i++) {
            var lerp = (i - bars / 2) / (float)(bars / 2);
            DrawLine(center + fwd * lerp - right, center + fwd * lerp + right, c);
            DrawLine(center + right * lerp - fwd, center + right * lerp + fwd, c);
        }
    }

    /// <summary>
    /// Recursive draw of one piece: its position is taken in the parent's frame (x along right, y
    /// up, z along forward) and its rotation is composed with the parent's; rootI is passed
    /// unchanged, so a whole tree shares its root's highlight.
    /// </summary>
    private void DebugDraw(Vector3 parentPos, TilerPiece.TilePieceRotation parentRot, TilerPiece piece, int rootI) {
        var (fwd0, right0, _) = RotToFwdRightAngle(parentRot);
        var pos = parentPos 
            + piece.pos.x * right0 
            + piece.pos.y * Vector3.up
            + piece.pos.z * fwd0;

        var rot = Rotate(parentRot, piece.rot);
        var (fwd, right, _) = RotToFwdRightAngle(rot);

        // Grid pieces expand into cells of type gridId, one per integer offset in the grid's
        // frame; for example, gridSize (2,1,3) draws six cells.
        if (piece.id == ID_GRID) {
            var cell = new TilerPiece() {
                id = piece.gridId,
                pos = Vector3Int.zero,
                rot = TilerPiece.TilePieceRotation.ZPlus,
                editorGroups = null,
            };
            for (var x = 0; x < piece.gridSize.x; x++) {
                for (var y = 0; y < piece.gridSize.y; y++) {
                    for (var z = 0; z < piece.gridSize.z; z++) {
                        cell.pos = new Vector3Int(x, y, z);
                        DebugDraw(pos, rot, cell, rootI);
                    }
                }
            }
            return;
        }

        // An unregistered id draws nothing, and its nested tiles are skipped too.
        if (!SubTileDefinition.TryGet(piece.id, out var def)) return;

        var fwdv = new Vector3(fwd.x, fwd.y, fwd.z);
        var rightv = new Vector3(right.x, right.y, right.z);
        var upv = Vector3.up;

        // Green when the root index is selected and gray otherwise; every root that is not hovered
        // is dimmed to 70%.
        var color = debug_selectedIxs.Contains(rootI)? Color.green : Color.gray;
        if (rootI != debug_hoveredI) color *= 0.7f;

        // Each flag entry names a cell offset from the piece; a floor flag draws at the cell base,
        // and wall flags draw a vertical rectangle half a unit up on the forward or right face.
        foreach (var flags in def.offsetFlags) {
            var p = pos + (Vector3)(flags.p.x * right)
                + (Vector3)(flags.p.z * fwd)
                + flags.p.y * Vector3.up;

            if ((flags.flags & WaterGrid.FLAG_FLOOR) != 0) {
                DebugDrawRect(p, fwdv * 0.5f, rightv * 0.5f, color);
            }

            if ((flags.flags & WaterGrid.FLAG_WALL_F) != 0) {
                DebugDrawRect(p + upv * 0.5f + fwdv * 0.5f, upv * 0.5f, rightv * 0.5f, color);
            }
            if ((flags.flags & WaterGrid.FLAG_WALL_R) != 0) {
                DebugDrawRect(p + upv * 0.5f + rightv * 0.5f, upv * 0.5f, fwdv * 0.5f, color);
            }
        }

        var dbg = piece.Get<SubTileDebugDrawData>();
        if (dbg != null && dbg.debugDrawType == SubTileDebugDrawData.DebugDrawType.Floor) {
            DebugDrawRect(pos, fwdv * 0.5f, rightv * 0.5f, color);
        }
        if (dbg != null && dbg.debugDrawType == SubTileDebugDrawData.DebugDrawType.FloorSparse) {
            DebugDrawRect(pos, fwdv * 0.5f, rightv * 0.5f, color, 4);
        }

        // Six faces of a dbg.size box centered half a unit up plus offset; with size one and zero
        // offset the faces sit at ±0.5 from that center.
        if (dbg != null && dbg.debugDrawType == SubTileDebugDrawData.DebugDrawType.Cube) {
            var innerPos = pos 
                + dbg.offset.x * rightv
                + dbg.offset.z * fwdv
                + upv * (0.5f + dbg.offset.y);
            var halfSize = dbg.size * 0.5f;
            DebugDrawRect(innerPos + upv * halfSize.y, fwdv * halfSize.z, rightv * halfSize.x, color);
            DebugDrawRect(innerPos - upv * halfSize.y, fwdv * halfSize.z, rightv * halfSize.x, color);
            DebugDrawRect(innerPos + fwdv * halfSize.z, upv * halfSize.y, rightv * halfSize.x, color);
            DebugDrawRect(innerPos - fwdv * halfSize.z, upv * halfSize.y, rightv * halfSize.x, color);
            DebugDrawRect(innerPos + rightv * halfSize.x, upv * halfSize.y, fwdv * halfSize.z, color);
            DebugDrawRect(innerPos - rightv * halfSize.x, upv * halfSize.y, fwdv * halfSize.z, color);
        }

        foreach (var nested in def.nestedTiles) {
            DebugDraw(pos, rot, nested, rootI);
        }
    }

    void OnEnable() {
        enableTime = Time.time;
    }

    void Update() {
        // Edit mode loads definitions if the registry is empty, and returns before drawing while
        // no selection set exists, because DebugDraw reads that set.
        if (!Application.isPlaying) {
            if (SubTileDefinition.idToDefinition.Count == 0) {
                SubTileDefinitionLoader.Load();
            }
            if (debug_selectedIxs == null) return;
            for (var i = 0; i < pieces.Count; i++) {
                var piece = pieces[i];
                DebugDraw(-centerOfMass, TilerPiece.TilePieceRotation.ZPlus, piece, i);
            }
            return;
        }

        // Play mode: only the started controlling client spawns, once, after createDelay seconds
        // have passed since OnEnable.
        if (!IsClientStarted || !IsController) return;
        if (Time.time - enableTime < createDelay) return;
        if (created) return;
        created = true;

        Debug.Log("Spawning sub " + debug_label);

        var subGo = Instantiate(subPrefab);
        var sub = subGo.GetComponent<SubBehaviour>();
        // Settings, synced values included, are copied onto the sub before Spawn.
        sub.interiorStart = interiorStart;
        sub.initialPieces = pieces;
        sub.centerOfMass.Value = centerOfMass;
        sub.isPlayerSub.Value = isPlayerSub;
        sub.debug_label.Value = debug_label;

        subGo.transform.position = transform.position;
        subGo.transform.rotation = transform.rotation;
        Spawn(subGo);

        MakeHoles(sub);
    }

    async void MakeHoles(SubBehaviour sub) {
        // allTiles is filled by each RenderedSubTile's Update once the sub registers, so the
        // search runs after this wait.
        await Awaitable.WaitForSecondsAsync(2f);
        foreach (var p in initialHoles) {
            // The nearest tile within 100 units that has a Holeable with no holes gets the hole;
            // if no tile qualifies, the marker is skipped.
            float minDist = 100f;
            Holeable minHoleable = null;
            foreach (var s in sub.tiler.allTiles) {
                var dist = (s.transform.position - p.position).magnitude;
                if (s.TryGetComponent<Holeable>(out var holeable)
                    && holeable.holes.Count <= 0 
                    && dist < minDist) {
                    minDist = dist;
                    minHoleable = holeable;
                }
            }
            if (minHoleable != null) {
                var holeGo = Instantiate(Stuff.HolePrefab);
                var hb = holeGo.GetComponent<HoleBehavior>();
                // Floor holeables take the hole at their position; others are shifted half a unit
                // along the tile's forward plus the hole's up.
                var off = minHoleable.isFloor? Vector3.zero : (minHoleable.transform.forward + hb.transform.up) * 0.5f;
                var holeablePos = minHoleable.transform.position + off;
                // Server setup is split around Spawn, then the hole and the holeable are linked to
                // each other.
                hb.InitHoleServerPreSpawn(holeablePos, sub, minHoleable);
                Spawn(holeGo);
                hb.InitHoleServer();
                minHoleable.AddHole(hb);
                hb.serverHoleables.Add(minHoleable);
            }
        }
        // The spawner is one-shot and removes itself after processing every marker.
        Destroy(gameObject);
    }
}
