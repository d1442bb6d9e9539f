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
        maxHp.Value = startingHp;
        hp.Value = startingHp;
    }

    // Positive amounts damage, negative ones heal; hp at or below 0 is death.
    [ServerRpc(RequireOwnership = false)]
    public void TakeHit(int amount)
    {
        hp.Value = Mathf.Clamp(hp.Value - amount, 0, maxHp.Value);
    }

    [ServerRpc(RequireOwnership = false)]
    public void SetHP(int value)
    {
        hp.Value = Mathf.Clamp(value, 0, maxHp.Value);
    }
}
