/*
 * Drives one in-world menu button. Click dispatches on the integer type to resume, open settings,
 * go back, or disconnect and optionally quit, and then runs any onClick callback. Hover is a
 * per-frame flag set by DiegeticEscapeMenu and cleared in Update, which fades the button's own
 * material copy toward hoverColor.
 */
using FishNet;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class EscapeMenuButtonBehavior : MonoBehaviour
{
	public int type;
	public bool hovered;
	public Color hoverColor = Color.green;
	[HideInInspector]
	public UnityAction onClick;

	Material mat;
	float hoverT;

	Color idleColor;

	bool initialized;

	void OnEnable()
	{
		var r = GetComponent<Renderer>();

		if (!initialized)
		{
			initialized = true;
			// The material is copied once, so color changes don't reach other renderers that share
			// it.
			r.sharedMaterial = mat = Instantiate(r.sharedMaterial);
			idleColor = mat.color;
		}
	}

	public void Click()
	{
		// Resume
		if (type == 1)
			Click_Resume();

		// Settings
		if (type == 2)
			Click_Settings();

		if (type == 3)
			Click_Type3();

		if (type == 4)
			Click_Leave();

		if (type == 5)
			Click_Quit();

		if (type == 6)
			Click_Back();

		if (onClick != null)
			onClick.Invoke();
	}

	void Update()
	{
		// At a rate of 15 per second, the button reaches full hover color in about 1/15 s.
		hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * 15 * (hovered ? 1 : -1));
		mat.color = Color.Lerp(idleColor, this.hoverColor, hoverT);

		this.hovered = false;
	}

	void Click_Resume()
	{
		DiegeticEscapeMenu.showing = false;
	}

	void Click_Settings()
	{
		DiegeticEscapeMenu.instance.menu = 1;
	}

	void Click_Type3()
	{
	}

	void Click_Leave()
	{
		// Records the expected disconnect time before stopping the client, and stops the server
		// too when this process is also hosting.
		ConnectionManager.instance.timeDisconnectExpected = Time.time;
		InstanceFinder.ClientManager.StopConnection();
		if (InstanceFinder.ServerManager.IsAnyServerStarted())
			InstanceFinder.ServerManager.StopConnection(true);
	}

	void Click_Quit()
	{
		ConnectionManager.instance.timeDisconnectExpected = Time.time;
		InstanceFinder.ClientManager.StopConnection();
		if (InstanceFinder.ServerManager.IsAnyServerStarted())
			InstanceFinder.ServerManager.StopConnection(true);

		Application.Quit();
	}

	void Click_Back()
	{
		DiegeticEscapeMenu.instance.menu = 0;
	}

	void Click_Type7()
	{
	}

	void Click_Type8()
	{
	}
}
