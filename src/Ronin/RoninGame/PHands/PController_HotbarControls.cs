using UnityEngine;

public class PController_HotbarControls : PController
{
    // do nothing if this isn't mine
    public override bool ShouldRun() => IsOwner;

    public override void Perform()
    {
        var hui = HotbarUI.instance;
        hui.enableInputs = mgr.activeLookInputController?.priority < priority;
    }
}
