/*
 * A serializable item stack holding id, count, durability and owning container id. Its container
 * and definition are looked up from global registries on every access.
 */
using System;
using FishNet;
using UnityEngine;
using UnityEngine.InputSystem;

[Serializable]
public class Item {
	public int id, count;
	public float durability;
	public int containerId;

	/// <summary>
	/// An id of 0 means the item has no container, and an unknown id also gives null.
	/// </summary>
	public ItemContainer container => containerId == 0 ? null :
		ContainerManager.instance.idToContainer.TryGetValue(containerId, out var v) ?
		v : null;
	public ItemDefinition def
    {
        get
        {
			// An unknown id logs an error and returns null instead of throwing.
			if (!ItemDefinition.TryGet(id, out ItemDefinition result))
            {
				Debug.LogError($"Failed to get def for {id}");
				return null;
            }
			return result;
        }
    }

	public Item CloneWithCount(int newCount) => new Item {
		id = id, count = newCount,
		durability = durability,
		containerId = containerId
	};

	/// <summary>
	/// A null or zero override falls back to count: with count 5, an override of 1 gives "1x Name"
	/// and an override of 0 gives "5x Name".
	/// </summary>
	public string NameWCount(int? overrideCount = null) => def.maxStackSize <= 1 ?
		def.displayName :
		$"{((overrideCount.HasValue && overrideCount.Value != 0) ? overrideCount : count)}x {def.displayName}";

	/// <summary>
	/// With maxStackSize 10 and count 7, this gives 3.
	/// </summary>
	public int RemainingCapacity => def.maxStackSize - count;

	public override string ToString() => $"Item{{id={id}, count={count}, durability={durability}, containerId={containerId}}}";
}
