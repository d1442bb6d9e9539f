/*
 * Switch that toggles its light channel in the sub's synced disabled set. Update reads the channel
 * from tile data, plays a click on change, swings the pole and swaps the indicator material.
 * Interact asks the server, through an RPC any client may call, to add or remove the channel, and
 * every peer sees the result through the synced set.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;

public class LightSwitchBehavior : NetInteractable
{
	public Renderer indicator;
	public Material matOn;
	public Material matOff;
	private RenderedSubTile rst;
	public AudioClip clipOn;
	public AudioClip clipOff;
	private AudioSource source;

	public Transform pole;

	public int channel;

	private float animT;
	bool lastDisabled;

	private void OnEnable()
	{
		source = GetComponent<AudioSource>();
		rst = GetComponentInParent<RenderedSubTile>();
	}

	void Update()
	{
		SubTileLightData data = rst.Get<SubTileLightData>();
		// Overwritten every frame from tile data, defaulting to 0 when there is none.
		channel = data?.channel ?? 0;
		bool isDisabled = DisabledLightChannels.Contains(channel);
		// lastDisabled starts false, so a channel that is already disabled plays the off clip on
		// the first frame.
		if (isDisabled != lastDisabled)
		{
			lastDisabled = isDisabled;
			source.PlayOneShot(isDisabled ? clipOff : clipOn);
		}

		// Moves at 10 per second, so a full swing takes 0.1 s, from -45 to 45 degrees.
		animT = Mathf.Clamp01(animT + (isDisabled ? -1 : 1) * Time.deltaTime * 10);
		pole.transform.localEulerAngles = Vector3.right * (-45 + 90 * animT);

		indicator.sharedMaterial = isDisabled ? matOff : matOn;
	}

	private SyncHashSet<int> DisabledLightChannels => rst.Sub.disabledLightChannels;

	public override string ActionDisplayText(PController_Interactor.Mod modifier)
    {
		if (!DisabledLightChannels.Contains(channel))
		{
			return "Turn Off";
		}
		else
		{
			return "Turn On";
		}
	}

    public override void Interact(PController_Interactor.Mod modifier)
    {
		// Asks for the opposite of the state this peer currently sees.
		SetLightDisabled(!DisabledLightChannels.Contains(channel));
	}

	[ServerRpc(RequireOwnership = false)]
	private void SetLightDisabled(bool disabled)
	{
		if (disabled)
		{
			DisabledLightChannels.Add(channel);
		}
		else
		{
			DisabledLightChannels.Remove(channel);
		}
	}
}
