/*
 * When the level begins, moves the player sub and its physics body to the start marker, turns the
 * player spawner off, and teleports each player body that has no sub to the sub's new position.
 */
using UnityEngine;

public class CatfishLevelBehaviour : LevelBehaviour
{
	public Transform                levelStartPos;

	public override void OnLevelBegin()
    {
        SubBehaviour sub = SubBehaviour.PlayerSub;
        if (sub == null) return;
        sub.transform.position                  = levelStartPos.position;
        sub.transform.rotation                  = levelStartPos.rotation;
        sub.physics.rb.transform.position       = levelStartPos.position;
        sub.physics.rb.transform.rotation       = levelStartPos.rotation;

        PlayerSpawner.instance.shouldBeActive.Value = false;

        // Runs after the sub has moved, so loose bodies land at the start position.
        foreach (var body in PControllerManager.ALL_PLAYER_BODIES)
        {
            if (body.sub == null)
            {
                body.TeleportTo(sub.transform.position);
            }
        }
    }

    public override void OnLevelEnd() { }
}
