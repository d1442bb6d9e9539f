/*
 * Asset for one tile type, stored by id in a static registry that SubTileDefinitionLoader fills
 * and TryGet reads; typed data entries are found by scanning a polymorphic list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewSubTile", menuName = "SubNotAClone/Sub Tile Definition")]
public class SubTileDefinition : ScriptableObject {
    [System.Serializable]
    public class STFlags {
        public Vector3Int p;
        public byte flags;
    }

    public int id;
    public string displayName;
    public GameObject prefab;

    public List<SubTiler.TilerPiece> nestedTiles;
    [SerializeReference]
    public List<SubTileData> subTileData;

    [HideInInspector]
    public List<STFlags> offsetFlags;
    [HideInInspector]
    public Vector3Int gridRadius;

    public static bool TryGet(int id, out SubTileDefinition def) => idToDefinition.TryGetValue(id, out def);
    public static Dictionary<int, SubTileDefinition> idToDefinition = new();

    /// <summary>
    /// The first entry assignable to T wins, so subclasses match too; a null list or no match gives
    /// null.
    /// </summary>
    public T Get<T>() where T : SubTileData {
        if (subTileData == null) return null;
        foreach (var d in subTileData) {
            if (d is T t) return t;
        }
        return null;
    }
}
