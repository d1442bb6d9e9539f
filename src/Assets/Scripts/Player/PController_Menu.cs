using UnityEngine;

/// <summary>
/// This is to manage things while the escape menu is shown: the arms are
/// moved to another render layer while the menu is open.
/// </summary>
public class PController_Menu : PController
{
    /// <summary>
    /// While the menu is open, we don't accept game input.
    /// </summary>
    public override bool ShouldMovementInputBeActive() => false;
    /// <summary>
    /// While the menu is open, we don't accept game input.
    /// </summary>
    public override bool ShouldLookInputBeActive() => false;

    /// <summary>
    /// Menu state seen last frame, to detect open/close transitions.
    /// </summary>
    bool lastShowing = false;

    /// <summary>
    /// We cache the arms object so that we don't need to look it up every frame
    /// </summary>
    GameObject arms;

    /// <summary>
    /// Whenever the menu transitions from open to closed or vice versa,
    /// - we switch the arms' render layer.
    /// </summary>
    public override void Perform()
    {
        // Looked up once on the first Perform. This expects a child "character" that holds
        // "body_arms".
        if (arms == null)
        {
            var characterTransform = transform.Find("character");
            arms = characterTransform.Find("body_arms").gameObject;
        }

        // The layer is written only on a change. lastShowing starts false, so the arms keep their
        // scene layer until the menu first opens.
        if (DiegeticEscapeMenu.showing != lastShowing)
        {
            lastShowing = DiegeticEscapeMenu.showing;
            arms.layer = DiegeticEscapeMenu.showing ? 14 : 7;
        }
    }
}
