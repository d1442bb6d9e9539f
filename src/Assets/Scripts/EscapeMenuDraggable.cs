/*
 * A volume slider for the escape menu. The value t maps to the handle's offset and to a mixer
 * decibel value, and it is saved under volumeKey.
 */
using UnityEngine;
using UnityEngine.Audio;

public class EscapeMenuDraggable : MonoBehaviour
{
	public float defaultVolume;
	public float t;

	public GameObject handle;

	public bool hovered;
	public Color hoverColor = Color.green;
	public AudioMixerGroup volumeMixerGroup;
	public string volumeKey;

	Material mat;
	float hoverT;

	Color idleColor;

	bool initialized;
	Vector3 initialPos;

	void OnEnable()
	{
		var r = GetComponent<Renderer>();

		if (!initialized)
		{
			initialPos = handle.transform.localPosition;
			initialized = true;
			r.sharedMaterial = mat = Instantiate(r.sharedMaterial);
			idleColor = mat.color;

			t = SettingsManager.Get<float>(volumeKey, defaultVolume);
			// The handle moves up to 0.66 local units either side of its start. For example, t=1
			// shifts it by +0.66.
			handle.transform.localPosition = initialPos + Vector3.right * 0.66f * 2 * (t - 0.5f);
			// Converts linear volume to decibels, so t=0.5 gives about -6 dB. Values near zero map
			// to -80 dB.
			volumeMixerGroup?.audioMixer.SetFloat(volumeKey, t < 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(t)) * 20);
		}
	}

	public void Click(Vector3 wp)
	{
		// Uses the hit point's local x plus 0.5, so a mesh spanning -0.5 to 0.5 locally maps to t
		// from 0 to 1.
		t = transform.worldToLocalMatrix.MultiplyPoint(wp).x + 0.5f;
		handle.transform.localPosition = initialPos + Vector3.right * 0.66f * 2 * (t - 0.5f);

		if (volumeMixerGroup != null)
		{
			var vol = t < 0.0001f ? -80f : Mathf.Log10(Mathf.Clamp01(t)) * 20;
			volumeMixerGroup.audioMixer.SetFloat(volumeKey, vol);
			SettingsManager.Set(volumeKey, t);
		}
	}

	void Update()
	{
		hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * 15 * (hovered ? 1 : -1));
		mat.color = Color.Lerp(idleColor, this.hoverColor, hoverT);

		this.hovered = false;
	}
}
