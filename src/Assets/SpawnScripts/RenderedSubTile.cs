/*
 * Networked tile instance that attaches to its sub once the sub's id is registered and keeps its
 * local transform in step with the synced rotation and position. Per-type tile data comes first
 * from synced JSON overrides, then from the definition named by typeId. Update attaches the tile
 * once, then reapplies the transform only when OnEnable or a change handler sets updateLPs.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class RenderedSubTile : NetworkBehaviour
{
    // To get back, subId gets the sub from the sub idToSub dict
    // then ix into the sub's tiler.pieces 
    public readonly SyncVar<SubIndex> ix = new();

    public readonly SyncVar<int> subId = new SyncVar<int>();
    public readonly SyncVar<int> effectiveRot = new SyncVar<int>();

    public readonly SyncVar<int> typeId = new SyncVar<int>();
    public bool isStatic;
    public readonly SyncVar<Vector3> localEulers = new SyncVar<Vector3>();
    public readonly SyncVar<Vector3Int> localPos = new SyncVar<Vector3Int>();
    public readonly SyncList<string> overrideDatas = new SyncList<string>();
    public readonly SyncList<string> overrideDataTypes = new SyncList<string>();

    /// <summary>
    /// Parallel to overrideDatas by index; each slot stays null until that entry is first
    /// requested, then holds the parsed object.
    /// </summary>
    private List<object> overrideDatasCachedDeserialized = new List<object>();
    private List<GameObject> colliderGos = new List<GameObject>();

    private bool initialized;

    [System.Serializable]
    public class SubIndex {
        public int i;
        public int j;
        public int k;
    }

    public bool Initialized => initialized;

    private SubBehaviour _sub;
    public SubBehaviour Sub {
        get {
            // Only a found sub is cached, so the lookup repeats on each access until the id
            // appears in idToSub.
            if (_sub != null) return _sub;
            SubBehaviour.idToSub.TryGetValue(subId.Value, out _sub);
            return _sub;
        }
    }
    private bool updateLPs;

    public Vector3Int debug_pos;

    public T Get<T>() where T : SubTileData {
        SubTileDefinition.TryGet(typeId.Value, out var def);
        
        // Override entries match on T's full type name; for example, a HardpointChannelData
        // override is parsed from JSON on the first call and served from the cache afterwards.
        for (var i = 0; i < overrideDataTypes.Count; i++) {
            // Pads the cache with nulls so it can be indexed up to i.
            if (overrideDatasCachedDeserialized.Count <= i) {
                overrideDatasCachedDeserialized.Add(null);
            }

            if (typeof(T).FullName != overrideDataTypes[i]) continue;
            var deserialized = (T)overrideDatasCachedDeserialized[i];
            if (deserialized == null) {
                overrideDatasCachedDeserialized[i] = deserialized = (T)JsonUtility.FromJson(overrideDatas[i], typeof(T));
            }
            return deserialized;
        }

        // With no override for T, falls back to the definition's entry, or null when typeId is not
        // registered.
        return def?.Get<T>();
    }

    void OnEnable() {
        updateLPs = true;
        localEulers.OnChange += (prev, next, asServer) => {
            updateLPs = true;
        };
        localPos.OnChange += (prev, next, asServer) => {
            updateLPs = true;
        };
    }

    void Update() {
        if (Sub == null) return;
        if (!initialized) {
            initialized = true;

            Sub.tiler.allTiles.Add(this);

            transform.parent = Sub.tiler.pieceRoot.transform;
            if (Sub.isPlayerSub.Value) {
                gameObject.RecursivelySetLayer(15, false);
            }
        }

        if (updateLPs) {
            updateLPs = false;
            transform.localEulerAngles = localEulers.Value;
            transform.localPosition = localPos.Value;
            foreach (var col in colliderGos) {
                col.transform.localEulerAngles = localEulers.Value;
                col.transform.localPosition = localPos.Value;
            }
        }
    }
}
