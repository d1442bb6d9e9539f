/*
 * Networked door whose open state is a SyncVar set through a server RPC that any client may call.
 * Interact predicts locally through openLocal, so IsOpen flips at once. The change callback
 * restarts the animation only when the server value differs from that prediction or there is none.
 * Update uses the shared changeTime to drive the shader phase-out, the collider's trigger mode and
 * renderer visibility. On the controller it also opens or closes water flow through the door's
 * bottom and top segments halfway through.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

public class DoorInteractable : NetInteractable
{
	public readonly SyncVar<bool> isOpen = new SyncVar<bool>();
	/// <summary>
	/// The local prediction wins until the change callback clears it.
	/// </summary>
	public bool IsOpen => openLocal ?? isOpen.Value;
	public float animationDuration = 4;
	public readonly int GRID_SIZE = 24;

	private AudioSource source;

	private bool? openLocal = null;
	private float changeTime;

	private RenderedSubTile renderedSubTile;
	private bool wasWalledOff = false;

	private Vector3 originalLocalPos;

	private Vector2Int? segmentsBottom;
	private Vector2Int? segmentsTop;

	private List<Renderer> childRenderers = new List<Renderer>();

	/// <summary>
	/// Flow already applied, so AdjustHole receives only the difference.
	/// </summary>
	private int lastFlow;
	private Vector3Int pos, otherPos;

	private bool lastRenderersEnabled;
	private BoxCollider boxCollider;

	private bool lastIsOpen;
	private SyncVar<bool>.OnChanged onIsOpenChange;

	[ServerRpc(RequireOwnership = false)]
	private void SetIsOpen(bool newIsOpen)
	{
		isOpen.Value = newIsOpen;
	}
	private void OnEnable()
	{
		renderedSubTile = GetComponentInParent<RenderedSubTile>();
		boxCollider = GetComponent<BoxCollider>();
		source = GetComponent<AudioSource>();
		originalLocalPos = transform.localPosition;
		// Far in the past, so the door starts with no animation running and can be used.
		changeTime = -100;
		gameObject.GetComponentsInChildren<Renderer>(childRenderers);
		// Kept in a field so OnDisable removes the same delegate.
		isOpen.OnChange += onIsOpenChange = (pval, nval, asServer) =>
		{
			// A confirmation of this client's own prediction does not restart the animation or
			// play a second sound.
			if(openLocal != null && openLocal.Value == nval)
            {
				return;
            }
			changeTime = Time.time;
			openLocal = null;
			source.PlayOneShot(source.clip);
		};
	}
	private void OnDisable()
    {
		transform.localPosition = originalLocalPos;
		isOpen.OnChange -= onIsOpenChange;
	}
	public override string ActionDisplayText(PController_Interactor.Mod modifier)
	{
		// Blank during the animation; CanInteract treats blank as "not usable".
		if (Time.time - changeTime < animationDuration)
        {
			return "";
        }
		return IsOpen ? "Close Door" : "Open Door";
	}
    public override void Interact(PController_Interactor.Mod modifier)
    {
		// Prediction is set first, so IsOpen and the sound respond before the RPC returns.
		openLocal = !IsOpen;
		changeTime = Time.time;
		
		source.PlayOneShot(source.clip);
		
		SetIsOpen(openLocal.Value);
	}

	public override bool CanInteract()
	{
		return ActionDisplayText(PController_Interactor.Mod.None) != "";
	}

	void Update()
	{
		// Opening ramps t from 0 to 1; closing inverts it, so t runs from 1 down to 0.
		float t = Mathf.Clamp01((Time.time - changeTime) / animationDuration);
		if (!IsOpen)
        {
			t = 1 - t;
        }

		// shader animation
		if (IsOpen != lastIsOpen)
		{
			lastIsOpen = IsOpen;
			// An open door's collider becomes a trigger.
			boxCollider.isTrigger = IsOpen;
			foreach (Material mat in gameObject.GetClonedChildMaterials())
			{
				mat.SetFloat("_PhaseOutAnimDuration", animationDuration);
				mat.SetFloat("_PhaseOutAnimStart", changeTime);
				mat.SetFloat("_PhaseOutAnimInverted", IsOpen ? 0 : 1);
			}
		}

		// disable child renderer when animation is over
		bool renderersEnabled = t < 1;
		// Renderers turn off once a door is fully open (t = 1) and stay on otherwise.
		if(renderersEnabled != lastRenderersEnabled)
        {
			lastRenderersEnabled = renderersEnabled;
			foreach (Renderer r in childRenderers)
			{
				r.enabled = renderersEnabled;
			}
		}

		// wall off or unwall halfway through animation
		bool shouldWallOff = t < 0.5f;
		// For example, at start a closed door has t = 0 and walls off with delta 0. Opening past
		// halfway applies +2 × MAX_PER_CELL, and closing applies the negative.
		if (IsController && shouldWallOff != wasWalledOff)
		{
			wasWalledOff = shouldWallOff;
			Holeable.EnsureSegments(ref segmentsBottom, ref pos, ref otherPos, renderedSubTile);
			Holeable.EnsureSegments(ref segmentsTop, ref pos, ref otherPos, renderedSubTile, Vector3Int.up);
			Debug.Log($"segmentsBottom.HasValue={segmentsBottom.HasValue} shouldWallOff={shouldWallOff}");
			if (segmentsBottom.HasValue)
            {
				int desiredFlow = shouldWallOff ? 0 : WaterGrid.MAX_PER_CELL * 2;
				int delta = desiredFlow - lastFlow;
				Debug.Log($"delta={delta} segmentsBottom.Value={segmentsBottom.Value} segmentsTop.Value={segmentsTop.Value}");
				renderedSubTile.Sub.waterGrid.AdjustHole(segmentsBottom.Value.x, segmentsBottom.Value.y, delta);
				renderedSubTile.Sub.waterGrid.AdjustHole(segmentsTop.Value.x, segmentsTop.Value.y, delta);
				lastFlow = desiredFlow;
			}
		}
	}
}
