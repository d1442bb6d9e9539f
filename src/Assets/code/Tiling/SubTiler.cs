/*
 * Builds a sub's tiles from its piece list and marks their floors and walls in
 * sub.waterGrid.tileToFlags. InitializePieces sends each root piece into AddPiece. AddPiece maps
 * positions and quarter turns into sub coordinates, expands grid pieces into cells and writes the
 * definition's offset flags. It then spawns the definition's prefab, with placement and overrides
 * held in sync variables, and recurses into nested tiles. The lookups and CombineStatics read
 * allTiles and skip null entries.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

public class SubTiler : NetworkBehaviour
{
    /// <summary>
    /// A tile id placed at an integer offset and quarter turn within its parent's frame; gridSize
    /// and gridId are read only for grid pieces.
    /// </summary>
    [System.Serializable]
    public class TilerPiece
    {
        public enum TilePieceRotation { ZPlus = 0, XPlus, ZMinus, XMinus }

        public int id;
        public Vector3Int pos;
        public TilePieceRotation rot;
        public List<string> editorGroups;
        [SerializeReference]
        public List<SubTileData> overrideData;
        public Vector3Int gridSize;
        public int gridId;

        /// <summary>
        /// The first override that is a T (or a subclass of it) wins over the definition's data;
        /// the result is null when neither has one or the id has no definition.
        /// </summary>
        public T Get<T>() where T : SubTileData
        {
            if (overrideData != null)
            {
                foreach (var d in overrideData)
                {
                    if (d is T t) return t;
                }
            }
            return SubTileDefinition.TryGet(id, out var def) ? def.Get<T>() : null;
        }
    }

    [System.NonSerialized]
    public List<RenderedSubTile> allTiles = new();
    public Transform pieceRoot;

    private void Awake()
    {
        // A root set in the inspector is kept; a created one has zero local pose, so it shares the
        // sub's frame.
        if (pieceRoot != null) return;
        pieceRoot = new GameObject("Piece Root").transform;
        pieceRoot.parent = transform;
        pieceRoot.localPosition = Vector3.zero;
        pieceRoot.localRotation = Quaternion.identity;
    }

    // Quarter turns clockwise seen from above (Unity's +y rotation): ZPlus faces +z, XPlus faces +x, ...
    public static (Vector3Int fwd, Vector3Int right, float angle) RotToFwdRightAngle(TilerPiece.TilePieceRotation rot)
    {
        // Example: XPlus gives forward (1,0,0), right (0,0,-1) and 90 degrees; in every case right
        // is forward turned one more quarter, and any other value falls to ZPlus.
        switch (rot)
        {
            case TilerPiece.TilePieceRotation.XPlus: return (Vector3Int.right, Vector3Int.back, 90f);
            case TilerPiece.TilePieceRotation.ZMinus: return (Vector3Int.back, Vector3Int.left, 180f);
            case TilerPiece.TilePieceRotation.XMinus: return (Vector3Int.left, Vector3Int.forward, 270f);
            default: return (Vector3Int.forward, Vector3Int.right, 0f);
        }
    }

    public static TilerPiece.TilePieceRotation Rotate(TilerPiece.TilePieceRotation parent, TilerPiece.TilePieceRotation local)
    {
        // Enum values count quarter turns, so member order matters. Example: XMinus (3) inside
        // XPlus (1) gives 4 % 4 = 0, ZPlus.
        return (TilerPiece.TilePieceRotation)(((int)parent + (int)local) % 4);
    }

    // Server: spawns every tile of the sub's pieces (nested tiles and grids expanded) and fills waterGrid.tileToFlags.
    public void InitializePieces()
    {
        var sub = GetComponent<SubBehaviour>();
        for (var i = 0; i < sub.pieces.Count; i++)
        {
            AddPiece(sub, Vector3Int.zero, TilerPiece.TilePieceRotation.ZPlus, sub.pieces[i], new RenderedSubTile.SubIndex { i = i, j = -1, k = -1 });
        }
    }

    // ix: i = root piece in sub.pieces, j = nested tile index in its definition (-1: none), k = cell in a grid (-1: none).
    private void AddPiece(SubBehaviour sub, Vector3Int parentPos, TilerPiece.TilePieceRotation parentRot, TilerPiece piece, RenderedSubTile.SubIndex ix)
    {
        // x runs along the parent's right, z along its forward and y straight up: under XPlus at
        // the origin, pos (1,0,2) lands at (0,0,-1) + (2,0,0) = (2,0,-1).
        var (fwd0, right0, _) = RotToFwdRightAngle(parentRot);
        var pos = parentPos + piece.pos.x * right0 + piece.pos.y * Vector3Int.up + piece.pos.z * fwd0;
        var rot = Rotate(parentRot, piece.rot);

        // A grid spawns nothing itself. Its cells of type gridId are numbered with z changing
        // fastest, so in a (2,1,3) grid cell (1,0,2) gets k = 5. A zero in any size gives no
        // cells, and the grid's overrides do not reach them.
        if (piece.id == SubSpawner.ID_GRID)
        {
            var k = 0;
            for (var x = 0; x < piece.gridSize.x; x++)
                for (var y = 0; y < piece.gridSize.y; y++)
                    for (var z = 0; z < piece.gridSize.z; z++)
                    {
                        var cell = new TilerPiece { id = piece.gridId, pos = new Vector3Int(x, y, z), rot = TilerPiece.TilePieceRotation.ZPlus };
                        AddPiece(sub, pos, rot, cell, new RenderedSubTile.SubIndex { i = ix.i, j = ix.j, k = k++ });
                    }
            return;
        }

        // An unknown id adds no flags, no tile and no nested tiles.
        if (!SubTileDefinition.TryGet(piece.id, out var def)) return;
        var (fwd, right, angle) = RotToFwdRightAngle(rot);

        // offsetFlags are tile-local: FLOOR is below the cell, WALL_F/WALL_R on the tile's forward/right side.
        if (def.offsetFlags != null)
        {
            foreach (var f in def.offsetFlags)
            {
                var p = pos + f.p.x * right + f.p.z * fwd + f.p.y * Vector3Int.up;
                // Every offset cell gets an entry, even with the floor bit clear; walls go through
                // AddWall because the cell they are stored on depends on the side's sub direction.
                AddFlag(sub.waterGrid, p, (byte)(f.flags & WaterGrid.FLAG_FLOOR));
                if ((f.flags & WaterGrid.FLAG_WALL_F) != 0) AddWall(sub.waterGrid, p, fwd);
                if ((f.flags & WaterGrid.FLAG_WALL_R) != 0) AddWall(sub.waterGrid, p, right);
            }
        }

        if (def.prefab != null)
        {
            // The instance's transform is left as it is; placement travels in sync variables that
            // are set before Spawn.
            var go = Instantiate(def.prefab);
            var tile = go.GetComponent<RenderedSubTile>();
            tile.subId.Value = sub.id.Value;
            tile.typeId.Value = def.id;
            tile.localPos.Value = pos;
            tile.localEulers.Value = new Vector3(0f, angle, 0f);
            tile.effectiveRot.Value = (int)rot;
            tile.ix.Value = ix;
            // JSON text and type name go into parallel lists; null entries are skipped in both, so
            // the indices stay aligned.
            if (piece.overrideData != null)
            {
                foreach (var d in piece.overrideData)
                {
                    if (d == null) continue;
                    tile.overrideDatas.Add(JsonUtility.ToJson(d));
                    tile.overrideDataTypes.Add(d.GetType().FullName);
                }
            }
            Spawn(go, Owner);
        }

        // Nested tiles use this tile's frame even when it has no prefab. j becomes the index in
        // this definition's list, so a deeper level replaces it, while i and k carry down.
        if (def.nestedTiles == null) return;
        for (var n = 0; n < def.nestedTiles.Count; n++)
        {
            AddPiece(sub, pos, rot, def.nestedTiles[n], new RenderedSubTile.SubIndex { i = ix.i, j = n, k = ix.k });
        }
    }

    // The grid keeps walls only on a cell's +z (WALL_F) and +x (WALL_R) side: a wall facing -z/-x is the neighbour's.
    private static void AddWall(WaterGrid grid, Vector3Int p, Vector3Int dir)
    {
        // dir is always a horizontal unit vector from RotToFwdRightAngle. Example: facing (0,0,-1)
        // from (2,0,5) stores WALL_F on (2,0,4); facing (1,0,0) stores WALL_R on the cell itself.
        if (dir.x + dir.z < 0) p += dir;
        AddFlag(grid, p, dir.z != 0 ? WaterGrid.FLAG_WALL_F : WaterGrid.FLAG_WALL_R);
    }

    private static void AddFlag(WaterGrid grid, Vector3Int p, byte flag)
    {
        // A missing cell reads as 0, so flags from overlapping tiles accumulate.
        grid.tileToFlags.TryGetValue(p, out var old);
        grid.tileToFlags[p] = (byte)(old | flag);
    }

    private readonly HashSet<RenderedSubTile> combinedStatics = new();

    // Merges the meshes of the tiles marked static under the piece root for drawing (Unity's static batching), each tile once.
    public void CombineStatics()
    {
        List<GameObject> gos = null; // called every frame: a list only when there are new static tiles
        foreach (var t in allTiles)
        {
            if (t != null && t.isStatic && combinedStatics.Add(t)) (gos ??= new List<GameObject>()).Add(t.gameObject);
        }
        if (gos != null) StaticBatchingUtility.Combine(gos.ToArray(), pieceRoot.gameObject);
    }

    public bool TryGetTile(int typeId, out RenderedSubTile tile)
    {
        foreach (var t in allTiles)
        {
            if (t != null && t.typeId.Value == typeId)
            {
                tile = t;
                return true;
            }
        }
        tile = null;
        return false;
    }

    /// <summary>
    /// results is cleared first; the return says whether any tile matched.
    /// </summary>
    public bool TryGetTiles(int typeId, List<RenderedSubTile> results)
    {
        results.Clear();
        foreach (var t in allTiles)
        {
            if (t != null && t.typeId.Value == typeId) results.Add(t);
        }
        return results.Count > 0;
    }
}
