/*
 * Tracks which client occupies each seat and switches that client's camera point to match.
 * TakeSeat and LeaveSeat are server RPCs that write the synced sitterConnId, where -1 means empty.
 * Every peer's Update compares that value with its own connection to toggle the camera point and
 * the shared anyActiveSeats flag. The seat list filled in OnEnable lets MySeat find the seat whose
 * camera point is active locally.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class Seat : NetworkBehaviour {
	/// <summary>
	/// Holds only enabled seats, because OnEnable adds each one and OnDisable removes it.
	/// </summary>
	private static List<Seat> allSeats = new List<Seat>();
	/// <summary>
	/// ClientId of the seated connection, or -1 when the seat is free; only the server RPCs and the
	/// controller-side cleanup in Update write it.
	/// </summary>
	public readonly SyncVar<int> sitterConnId = new SyncVar<int>(-1);
	public CameraPoint cameraPoint;
	public Transform spot;
	protected bool wasActive;
	public Transform rightHandSpot;
	public Transform leftHandSpot;
	public UnityAction onSeatTakenServer;
	private InputAction cancelAction;
	public static bool anyActiveSeats;

	public static Seat MySeat() {
		CameraPoint cameraPoint = null;
		Seat result = null;
		foreach (Seat seat in allSeats) {
			if (seat.cameraPoint?.isActive != true) {
				continue;
			}
			// Higher priority wins, and an equal priority falls to the higher tieBreaker; on a
			// full tie the seat found first in the list stays chosen.
			if (cameraPoint == null || seat.cameraPoint.priority > cameraPoint.priority || (seat.cameraPoint.priority == cameraPoint.priority && seat.cameraPoint.tieBreaker > cameraPoint.tieBreaker)) {
				cameraPoint = seat.cameraPoint;
				result = seat;
			}
		}
		return result;
	}

	[ServerRpc(RequireOwnership = false)]
	public void TakeSeat(NetworkConnection sender = null) {
		// First request wins: a second client's TakeSeat is ignored while the seat is held, and
		// the server-side callback fires only on a successful take.
		if (sitterConnId.Value == -1) {
			sitterConnId.Value = sender.ClientId;
			if (onSeatTakenServer != null) {
				onSeatTakenServer();
			}
		}
	}

	[ServerRpc(RequireOwnership = false)]
	public void LeaveSeat(NetworkConnection sender = null) {
		// Only the current sitter can free the seat, so a stray LeaveSeat from another client does
		// nothing.
		if (sitterConnId.Value == sender.ClientId) {
			sitterConnId.Value = -1;
		}
	}

	private void OnEnable() {
		cancelAction = InputSystem.actions.FindAction("Tab");
		wasActive = cameraPoint?.isActive ?? false;
		allSeats.Add(this);
		SeatEnable();
	}

	protected virtual void SeatEnable() {
	}

	private void OnDisable() {
		// Clears the global flag only if this seat had turned its camera on, so disabling an idle
		// seat leaves another seat's state alone.
		if (wasActive) anyActiveSeats = false;
		wasActive = false;
		allSeats.Remove(this);
	}

	private void Update() {
		// On the controlling side, frees a seat whose sitter's connection is no longer listed or
		// no longer active, so a disconnected player doesn't hold it forever.
		if (base.IsController && sitterConnId.Value != -1 && (!InstanceFinder.ClientManager.Clients.TryGetValue(sitterConnId.Value, out var connection) || !connection.IsActive)) {
			sitterConnId.Value = -1;
		}
		// The local sitter leaves with the input action named "Tab"; the RPC goes to the server,
		// and the camera follows once the synced value changes.
		if (sitterConnId.Value == base.LocalConnection.ClientId && cancelAction.WasPressedThisFrame()) {
			LeaveSeat();
		}
		if (cameraPoint != null) {
			bool isSitter = sitterConnId.Value == base.LocalConnection.ClientId;
			// Acts only on a change, so the camera point and anyActiveSeats are written once per
			// sit or stand, not every frame.
			if (wasActive != isSitter) {
				cameraPoint.isActive = isSitter;
				wasActive = isSitter;
				anyActiveSeats = isSitter;
			}
		}
		SeatUpdate();
	}

	protected virtual void SeatUpdate() {
	}
}
