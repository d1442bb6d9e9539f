/*
 * Places a worn flashlight beside a character's head and aims it at the synced look position. It
 * lights up when the parent's light toggle is on and the first container item has durability. It
 * runs from RenderedItem.afterBodyUpdate, subscribed on enable, rather than from Update. The head,
 * look sync and toggle are found lazily, and the method returns early until all three exist. On
 * the controller, a lit item loses durability and is marked dirty; material slot 1 swaps between
 * lit and unlit.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class WornFlashlightBehavior : MonoBehaviour
{
	public GameObject flashlightModel;
	public Light flashlightLight;
	public AudioSource clickSource;
	public Renderer flashlightRenderer;
	public Material litMaterial;
	public Material unlitMaterial;

	private RenderedItem ri;
	private Transform head;

	private SubBehaviour sub;

	private PControllerManager mgr;

	private PController_LookDirectionSync lookDirSync;

	private PController_ToggleLight toggleLight;

	private List<Material> mats = new List<Material>();

	bool lastLit;

	private void OnEnable()
	{
		ri = GetComponent<RenderedItem>();
		ri.afterBodyUpdate += AfterBodyUpdate;
		flashlightLight.enabled = false;
		flashlightRenderer.GetSharedMaterials(mats);
		// Slot 1 is the lit or unlit slot, so the renderer needs at least two materials.
		mats[1] = unlitMaterial;
		flashlightRenderer.SetSharedMaterials(mats);
	}

	private void OnDisable()
	{
		ri.afterBodyUpdate -= AfterBodyUpdate;
	}

	private void AfterBodyUpdate()
	{
		if (head == null)
		{
			// Path is searched under the parent.
			head = transform.parent.Find("character/Mini Simple Armature/Hips/Spine/Spine1/Spine2/Neck/Head");
		}
		if (head == null)
		{
			return;
		}

		if (lookDirSync == null)
		{
			lookDirSync = GetComponentInParent<PController_LookDirectionSync>();
		}
		if (lookDirSync == null)
		{
			return;
		}

		Item item = ri.container?[0];

		if (toggleLight == null)
		{
			toggleLight = GetComponentInParent<PController_ToggleLight>();
			// Seeds lastLit from the current state, so the first check below does not click.
			lastLit = toggleLight != null && toggleLight.LightsLit && (item == null ? false : item.durability > 0);
			flashlightRenderer.GetSharedMaterials(mats);
			mats[1] = lastLit ? litMaterial : unlitMaterial;
			flashlightRenderer.SetSharedMaterials(mats);
		}
		if (toggleLight == null)
		{
			return;
		}

		// Offset half a unit up and half a unit right in the head's frame.
		flashlightModel.transform.position = head.transform.position + head.transform.up * 0.5f + head.transform.right * 0.5f;
		flashlightModel.transform.LookAt(lookDirSync.LookPosWorld);

		bool isLit = toggleLight.LightsLit && (item == null ? false : item.durability > 0);
		flashlightLight.enabled = isLit;
		if (isLit != lastLit) {
			lastLit = isLit;
			clickSource.Play();
			flashlightRenderer.GetSharedMaterials(mats);
			mats[1] = lastLit ? litMaterial : unlitMaterial;
			flashlightRenderer.SetSharedMaterials(mats);
		}

		if(item != null && ContainerManager.instance.IsController && isLit)
		{
			// Each call subtracts fixedDeltaTime / 60. If it runs once per fixed step, a full item
			// (1) lasts 60 seconds.
			item.durability = Mathf.Clamp01(item.durability - Time.fixedDeltaTime / 60f);
			// Marks slot 0 of the item's container for sync.
			ContainerManager.SERVER_MarkDirty(ri.item.containerId, 0);
		}

		mgr = lookDirSync.GetComponent<PControllerManager>();
		sub = mgr.sub;
	}
}
