/*
 * Fades a per-instance black overlay up to 90% opacity while the escape menu shows, and back out
 * when it doesn't.
 */
using UnityEngine;

public class MainMenuDarkBG : MonoBehaviour
{
	float t;
	Material mat;

	void OnEnable()
	{
		var r = GetComponent<Renderer>();
		if (mat == null)
			r.material = mat = Instantiate(r.sharedMaterial);
	}

	void Update()
	{
		t = Mathf.Clamp01(t + Time.deltaTime * 15 * (DiegeticEscapeMenu.showing ? 1 : -1));
		mat.color = new Color(0, 0, 0, t * 0.9f);
	}
}
