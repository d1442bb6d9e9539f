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
			r.sharedMaterial = mat = Instantiate(r.sharedMaterial);
			idleColor = mat.color;
		}
	}

	public void Click()
	{
		// Resume
		if (type == 1)
			Click_Type1();

		// Settings
		if (type == 2)
			Click_Type2();

		if (type == 3)
			Click_Type3();

		if (type == 4)
			Click_Type4();

		if (type == 5)
			Click_Type5();

		if (type == 6)
			Click_Type6();

		if (onClick != null)
			onClick.Invoke();
	}

	void Update()
	{
		hoverT = Mathf.Clamp01(hoverT + Time.deltaTime * 15 * (hovered ? 1 : -1));
		mat.color = Color.Lerp(idleColor, this.hoverColor, hoverT);

		this.hovered = false;
	}

	void Click_Type1()
	{
		DiegeticEscapeMenu.showing = false;
	}

	void Click_Type2()
	{
		DiegeticEscapeMenu.instance.menu = 1;
	}

	void Click_Type3()
	{
	}

	void Click_Type4()
	{
		ConnectionManager.instance.timeDisconnectExpected = Time.time;
		InstanceFinder.ClientManager.StopConnection();
		if (InstanceFinder.ServerManager.IsAnyServerStarted())
			InstanceFinder.ServerManager.StopConnection(true);
	}

	void Click_Type5()
	{
		ConnectionManager.instance.timeDisconnectExpected = Time.time;
		InstanceFinder.ClientManager.StopConnection();
		if (InstanceFinder.ServerManager.IsAnyServerStarted())
			InstanceFinder.ServerManager.StopConnection(true);

		Application.Quit();
	}

	void Click_Type6()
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
