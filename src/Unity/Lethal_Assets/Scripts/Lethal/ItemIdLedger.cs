using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemIdLedger : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public int id;
        public string assetGuid; // string form of Unity GUID
        public string assetName; // for human inspection
    }

    [SerializeField]
    private List<Entry> _entries = new List<Entry>();

    public IReadOnlyList<Entry> Entries => _entries;

    // Find an entry by its ID
    public Entry? FindById(int id)
    {
        // Linear scan. With duplicate ids the first entry is returned, and null is returned when
        // none match.
        foreach (var e in _entries)
            if (e.id == id)
                return e;
        return null;
    }
}
