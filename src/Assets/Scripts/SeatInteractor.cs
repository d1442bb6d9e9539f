/*
 * Lets the player interact with a parent Seat: shows a prompt that depends on whether the seat is
 * taken, and requests the seat through the server RPC.
 */
using FishNet.Object;
using UnityEngine;

public class SeatInteractor : Interactable {
	[HideInInspector]
	public Seat seat;

	public string seatDisplayText;

	public string seatDisplayTextTaken;

	private void OnEnable() {
		seat = GetComponentInParent<Seat>();
	}

	public override string ActionDisplayText(PController_Interactor.Mod modifier) {
		// Any sitter, including the local player, shows the taken text.
		if (seat.sitterConnId.Value != -1) {
			return seatDisplayTextTaken;
		}
		return seatDisplayText;
	}

	public override void Interact(PController_Interactor.Mod modifier) {
		// This check is local, and the server's TakeSeat decides if two players try at once.
		if (seat.sitterConnId.Value == -1) {
			seat.TakeSeat();
		}
	}
}
