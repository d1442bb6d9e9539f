/*
 * Each ToggleLight press flips a local flag and sends it to the server's SyncVar; LightsLit gives
 * the owner its local value and other clients the synced one.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine.InputSystem;

public class PController_ToggleLight : PController
{
    InputAction actionToggleLight;
    public readonly SyncVar<bool> _lightsLit = new(false);
    bool lightsLitLocal;

    public bool LightsLit => IsOwner ? lightsLitLocal : _lightsLit.Value;

    void OnEnable()
    {
        actionToggleLight = InputSystem.actions.FindAction("ToggleLight");
    }

    [ServerRpc] void SetLightsLit(bool lit) { _lightsLit.Value = lit; }

    public override void Perform()
    {
        // Does nothing while the active movement controller has a higher priority.
        if (mgr.activeMovementInputController.priority > priority) return;
        if (actionToggleLight.WasPressedThisFrame())
        {
            lightsLitLocal = !lightsLitLocal;
            SetLightsLit(lightsLitLocal);
        }
    }
}
