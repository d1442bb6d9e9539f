using UnityEngine;

public class PController_HotbarControls : PController
{
    // do nothing if this isn't mine
    public override bool ShouldRun() => IsOwner;

    public override void Perform()
    {
        // The hotbar takes input only when the active look controller has lower priority. A null
        // controller makes the comparison false, which disables input.
        HotbarUI.instance.enableInputs = mgr.activeLookInputController?.priority < priority;
    }
}
