/*
 * An interactable whose prompt text and click action are both assigned from outside, as
 * MicrowaveBehavior does each frame.
 */
using UnityEngine.Events;

public class MicrowaveButton : Interactable
{
    public UnityAction onClick;
    public string message;

    public override string ActionDisplayText(PController_Interactor.Mod modifier) => message;

    public override void Interact(PController_Interactor.Mod modifier)
    {
        onClick?.Invoke();
    }
}
