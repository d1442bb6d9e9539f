/*
 * Base for level behaviours: each one registers itself by id in a static map when enabled, and the
 * transition manager looks it up there to call its begin and end hooks.
 */
using FishNet.Connection;
using FishNet.Object;
using System.Collections.Generic;

public class LevelBehaviour : NetworkBehaviour
{
    // Ids (must match LevelTransitionManager):
    // 1. Hub
    // 2. Dive Minigame
    // 3. CatFish
    public int id;

    public static Dictionary<int, LevelBehaviour> idToLevelBehaviour = new Dictionary<int, LevelBehaviour>();

    private void OnEnable()
    {
        idToLevelBehaviour[id] = this;
    }

    public virtual void OnLevelBegin() { }
    public virtual void OnLevelEnd() { }
}
