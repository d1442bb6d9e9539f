/*
 * A hub level that does nothing when it begins or ends.
 */
using UnityEngine;

public class HubLevelBehaviour : LevelBehaviour
{
    public override void OnLevelBegin() { }
    public override void OnLevelEnd() { }
}
