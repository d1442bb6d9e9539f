/*
 * One rule for a container's slots; DisallowItem returns true when the item breaks it.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemSlotRestriction
{
	public string spriteName;
	public int index = -1; // Defaults to -1 i.e. any index
    public int[] allowedTypeIds;
	public string[] allowedTags, disallowedTags;

	public bool DisallowItem(int ix, Item item)
	{
		// A rule bound to a different slot never blocks anything.
		if (index >= 0 && index != ix) return false;
		// A null or empty list adds no constraint; otherwise the item's id must appear in it.
		if (allowedTypeIds != null && allowedTypeIds.Length > 0)
		{
			bool any = false;
			foreach (var i in allowedTypeIds) if (item.id == i) any = true;
			if (!any) return true;
		}
		if (allowedTags != null && allowedTags.Length > 0)
		{
			bool any = false;
			// The item needs at least one tag in common with the allowed list.
			foreach (var i in allowedTags) foreach (var j in item.def.tags) if (i == j) any = true;
			if (!any) return true;
		}
		if (disallowedTags != null && disallowedTags.Length > 0)
		{
			// Any tag shared with the disallowed list blocks the item.
			foreach (var i in disallowedTags) foreach (var j in item.def.tags) if (i == j) return true;
		}
		return false;
	}
}
