/*
 * A ScriptableObject describing one item type. The static definitions dictionary, filled by
 * ItemDefinitionLoader, maps ids to definitions for TryGet. Get<T> picks a typed data block from
 * itemData, and SpawnLocalNonPhysical instantiates the prefab as a visual-only copy.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

[CreateAssetMenu(fileName = "NewItemDefinition", menuName = "SubNotAClone/Item Definition")]
public class ItemDefinition : ScriptableObject
{
	public static readonly string
		TAG_EQUIP_SUIT = "equip-suit",
		TAG_EQUIP_HEAD = "equip-head";

	public int id;
	[HideInInspector] public bool idLocked;
	[HideInInspector] public int previousId;
	public string displayName;
	[TextArea]
	public string description;
	public Sprite sprite;
	public GameObject prefab;

	[Min(1)]
	public int maxStackSize = 1;
	public float maxDurability = -1;

	public string[] tags;
	[SerializeReference]
	public List<ItemData> itemData;

	/// <summary>
	/// Empty until ItemDefinitionLoader runs, so TryGet fails before then.
	/// </summary>
	public static Dictionary<int, ItemDefinition> definitions = new();
	public static bool TryGet(int id, out ItemDefinition def) => definitions.TryGetValue(id, out def);

	public T Get<T>() where T : ItemData
	{
		if (itemData == null) return default;
		foreach (var data in itemData)
		{
			// The first match wins; a type with no entry gives null.
			if (data is T t) return t;
		}
		return default;
	}

	/// <summary>
	/// A reused list avoids allocating on each spawn; it is cleared after use so it holds no
	/// references.
	/// </summary>
	List<Collider> tempColliders = new List<Collider>();
	public GameObject SpawnLocalNonPhysical()
	{
		if (prefab == null)
		{
			Debug.LogError($"def.id={id} displayName={displayName} missing prefab");
		}
		var obj = Object.Instantiate(prefab);
		obj.GetComponentsInChildren(tempColliders);
		foreach (var col in tempColliders)
		{
			// Trigger colliders are kept and solid ones are destroyed, so the copy does not
			// physically collide.
			if (!col.isTrigger) Destroy(col);
		}
		tempColliders.Clear();
		obj.SetActive(true);
		obj.name = "TMP - " + obj.name;
		obj.RecursivelySetNoRadar();
		return obj;
	}
}
