using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class Health : NetworkBehaviour
{
    public int startingHp = 10;

    public readonly SyncVar<int> hp = new();
    public readonly SyncVar<int> maxHp = new(); // 0 until the server has set it

    public override void OnStartServer()
    {
        // maxHp is the upper bound for every clamp below and reads 0 before this runs, so it is
        // set first.
        maxHp.Value = startingHp;
        hp.Value = startingHp;
    }

    // Positive amounts damage, negative ones heal; hp at or below 0 is death. From the owner (the debug menu) or the
    // host's own code (drowning, the customization seat's crush); other clients' calls are refused.
    [ServerRpc(RequireOwnership = false)]
    public void TakeHit(int amount, NetworkConnection caller = null)
    {
        if (caller != Owner && !caller.IsLocalClient) return;
        // For example, with hp 10 and maxHp 10, amount -5 stays 10 and amount 15 gives 0.
        hp.Value = Mathf.Clamp(hp.Value - amount, 0, maxHp.Value);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetHP(int value, NetworkConnection caller = null)
    {
        // Owner only, without the local-client exception that TakeHit has.
        if (caller != Owner) return;
        hp.Value = Mathf.Clamp(value, 0, maxHp.Value);
    }
}
