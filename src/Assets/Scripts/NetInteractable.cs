/*
 * Networked counterpart of Interactable with the same overridable defaults: interaction allowed,
 * empty action text and no item taking.
 */
using FishNet.Object;
using UnityEngine;

public class NetInteractable : NetworkBehaviour
{
	public virtual void Interact(PController_Interactor.Mod modifier) { }
	public virtual bool CanInteract() { return true; }
	public virtual string ActionDisplayText(PController_Interactor.Mod modifier) { return ""; }

	public virtual bool CanTakeItems()
	{
		return false;
	}
}
