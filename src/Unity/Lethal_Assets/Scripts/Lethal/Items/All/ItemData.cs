/*
 * Typed data blocks that an ItemDefinition keeps in its itemData list, and ItemDefinition.Get<T>
 * returns the first block of a requested type. ContainerData holds a slot count and slot
 * restrictions; the other classes hold equip, light, melee and use settings.
 */
using UnityEngine;

[System.Serializable]
public class ItemData {}

[System.Serializable]
public class ContainerData : ItemData
{
	[Space(-10), Header("Container Data"), Min(1)]
	public int slotCount = 1;
	public ItemSlotRestriction[] slotRestrictions;

	public bool DisallowItem(int ix, Item item)
	{
		// A null item or a negative id is always allowed. Otherwise one restriction returning true
		// is enough to block the item.
		if (item == null || item.id < 0) return false;
		foreach (var restriction in slotRestrictions)
			if (restriction.DisallowItem(ix, item)) return true;
		return false;
	}
}

[System.Serializable]
public class EquipData : ItemData
{
	[Space(-10), Header("Equip Data")]
	public string characterClothingObjectName;
	public GameObject equippedPrefab;
}

[System.Serializable]
public class ItemLightData : ItemData
{
	[Space(-10), Header("Light Data")]
	public bool unused;
}

[System.Serializable]
public class MeleeData : ItemData
{
	[Space(-10), Header("Melee Data")]
	public float swingRadius = .4f;
	public float swingDuration = .3f;
	public SwingEasing swingEasing = SwingEasing.EaseInOut;

	[Header("Stab (Quick Click)")]
	public float stabDuration = .25f;
	public float stabDistance = .8f;
}

[System.Serializable]
public class UseData : ItemData
{
	[Space(-10), Header("Use Data")]
	public string useType;
}
