/*
 * Creates a container on the server once, when this object spawns, and shares its id through a
 * SyncVar. Any peer then resolves the ItemContainer lazily from ContainerManager's id registry.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using System.Collections.Generic;

/// Spawns a container, according to a ContainerData.
public class ContainerSpawner : NetworkBehaviour, Container_Provider
{
    public ContainerData data;

    public readonly SyncVar<int> containerId = new ();
    private ItemContainer _container;
    
    public List<Item> initialItems = new ();
    
    public string debugName;
    
    public ItemContainer container
    {
        get
        {
            // The lookup is cached only once it succeeds, so until the container has registered
            // locally the property returns null and retries on the next access.
            if (_container == null && containerId.Value > 0)
                ContainerManager.instance.idToContainer.TryGetValue(containerId.Value, out _container);
            return _container;
        }
    }

    public bool initialized;

    public override void OnSpawnServer(NetworkConnection connection)
    {
        if (initialized) return;
        initialized = true;
        containerId.Value = ContainerManager.instance.SERVER_CreateContainer(
            sourceItemId: 0,
            overrideContainerData: data,
            initialItems: initialItems,
            debugName: debugName == "" ? gameObject.name : debugName
        );
    }

    public Item this[int ix]  => container?[ix];
    public int Count => container?.Count ?? 0;
}
