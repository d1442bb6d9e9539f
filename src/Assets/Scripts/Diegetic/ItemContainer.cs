/*
 * Holds a container's networked item list plus a local, per-slot list of predicted overrides that
 * the indexer returns in place of the synced item. Each instance registers itself with
 * ContainerManager by id on network start. Its ContainerData comes from the source item's
 * definition or from the override SyncVar.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ItemContainer : NetworkBehaviour
{
    public readonly SyncList<Item> MGR_ONLY_items = new ();
    public readonly SyncVar<int> id = new ();
    public readonly SyncVar<ContainerData> overrideContainerData = new();
    public readonly SyncVar<int> sourceItemId = new();
    public readonly SyncVar<string> debugName = new();

    public bool DisallowItem (int ix, Item item) => 
        ContainerData.DisallowItem(ix, item);

    private ContainerData _containerData;
    public ContainerData ContainerData
    {
        get
        {
            // The result is cached only when non-null; a source item id above 0 takes precedence
            // over overrideContainerData.
            if (_containerData != null) return _containerData;
            if (sourceItemId.Value > 0)
            {
                ItemDefinition.TryGet(sourceItemId.Value, out var def);
                _containerData = def.Get<ContainerData>();
                return _containerData;
            }
            _containerData = overrideContainerData.Value;
            return _containerData;
        }
    }

    // Each player locally stores the last overrides they were aware of.
    private List<ContainerManager.InvActionPerformInfo> localOverridesByIndex = new ();
    public List<ContainerManager.InvActionPerformInfo> MGR_ONLY_overrides => localOverridesByIndex;
    
    public int Count => MGR_ONLY_items.Count;
    
    /// <summary>
    /// Every existing entry is cleared before the new ones are placed by ix, so a slot absent from
    /// overrides falls back to the synced item. Each ix must be below the list size set in
    /// OnStartNetwork.
    /// </summary>
    public void UpdateOverrides(List<ContainerManager.InvActionPerformInfo> overrides)
    {
        // clear old overrides
        for (int i = 0; i < localOverridesByIndex.Count; i ++)
            localOverridesByIndex[i] = null;
        
        // add new overrides
        foreach (var o in overrides)
            localOverridesByIndex[o.ix] = o;
    }

    public override void OnStartNetwork()
    {
        if (id.Value == 0)
            Debug.LogError("Container ID not set!");

        transform.parent = ContainerManager.instance.transform;
        name = id.Value.ToString();

        // One null override per slot present at network start sizes the list that UpdateOverrides
        // and the indexer use.
        for (int i = 0; i < MGR_ONLY_items.Count; i ++)
            localOverridesByIndex.Add(null);
        
        ContainerManager.instance.idToContainer[id.Value] = this;
    }

    public Item MGR_ONLY_RawItem(int i) => MGR_ONLY_items[i];


    /// The ONLY interface that should be used to access container items.
    /// Provides a consistent view of the items (pre and post last-action state).
    /// Includes any predictive overrides.
    public Item this[int i]
    {
        get
        {
            // Out-of-range indexes, including negative ones, yield null instead of throwing.
            if (i < 0 || i >= MGR_ONLY_items.Count) return null;
            if (localOverridesByIndex[i] != null)
                return localOverridesByIndex[i].item;
            return MGR_ONLY_items[i];
        }
    }

    /// <summary>
    /// Returns the first index whose indexer value is null, overrides included, or null when no
    /// slot is open.
    /// </summary>
    public int? FirstOpenSlot ()
    {
        for (int ix = 0; ix < Count; ix ++)
        {
            if (this[ix] == null)
                return ix;
        }
        return null;
    }
}
