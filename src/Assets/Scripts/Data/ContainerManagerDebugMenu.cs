/*
 * Draws an IMGUI debug section that steps through the containers registered with ContainerManager
 * and lists the selected one's slots and local overrides.
 */
using System.Linq;
using UnityEngine;

public class ContainerManagerDebugMenu : CustomDebugSection
{
    /// <summary>
    /// May name an id that is not registered; then only the id is shown.
    /// </summary>
    public int cId;

    public override void OnSection ()
    {
        var m = ContainerManager.instance;
        
        GUILayout.BeginHorizontal();
        int prev = 0;
        int next = m.idToContainer.Keys.ElementAtOrDefault(0);
        bool nextSet = false;
        // One pass in dictionary order finds cId's neighbours. prev is the key before it, or 0 if
        // cId is first. next is the key after it, wrapping to the first key when cId is last.
        foreach (var entry in m.idToContainer)
        {
            if (nextSet)
            {
                next = entry.Key;
                break;
            }
            else if (entry.Key == cId) 
                nextSet = true;
            else
                prev = entry.Key;
        }
        if (GUILayout.Button("<", GUILayout.Width(30))) cId = prev;
        m.idToContainer.TryGetValue(cId, out var cont);
        if (cont)
            GUILayout.Label($"cId={cId} {cont.debugName.Value}", GUILayout.Width(200));
        else
            GUILayout.Label($"cId={cId}", GUILayout.Width(200));
        if (GUILayout.Button(">", GUILayout.Width(30))) cId = next;
        GUILayout.EndHorizontal();
        
        if (cont)
        {
            GUILayout.Label($"cont.Count={cont.Count}");
            for (int i = 0; i < cont.Count; i ++)
            {
                // The indexer applies overrides while the raw item is the synced value; a
                // differing raw item is shown in parentheses.
                var actual = cont[i];
                var raw = cont.MGR_ONLY_RawItem(i);
                if (raw != actual)
                    GUILayout.Label($"{i}: {actual?.NameWCount()} ({raw?.NameWCount()})");
                else
                    GUILayout.Label($"{i}: {actual?.NameWCount()}");
            }
            var overrides = cont.MGR_ONLY_overrides;
            GUILayout.Label($"overrides: {overrides.Count}");
            for (int i = 0; i < overrides.Count; i ++)
            {
                GUILayout.Label($"{i}: {overrides[i]}");
            }
        }
    }
}
