/*
 * Shows an in-world escape menu in front of the camera when the Escape action fires. The menu is
 * anchored to the sub under the camera, or else the local player's sub, so it moves with it. While
 * showing, it raycasts from menuCamera at the mouse position to hover and click buttons and
 * sliders, and it closes once the camera moves away. The static showing flag is also written by
 * the buttons, so changes are detected against lastShowing each Update.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using FishNet;
using TMPro;

public class DiegeticEscapeMenu : MonoBehaviour
{
	public static bool showing;
	public static DiegeticEscapeMenu instance;

	public GameObject contentShared;
	public GameObject contentMain;
	public GameObject contentSettings;

	/// <summary>
	/// The menu pose is stored in the sub's local space, or in world space when no sub was found,
	/// and is captured when the menu opens.
	/// </summary>
	public Vector3 lp;
	public Quaternion lr;
	public int subId;
	public Vector3 menuOffset = new Vector3(0, 0, 1.5f);

	/// <summary>
	/// menu selects the page, with 0 for main and 1 for settings. A lastMenu of -1 forces the
	/// content visibility to refresh.
	/// </summary>
	public int lastMenu = -1;
	public int menu;

	bool lastShowing;

	public Camera menuCamera;
	private EscapeMenuDraggable clickedDraggable = null;

	InputAction actionEscape;
	InputAction actionClick;

	RaycastHit[] results = new RaycastHit[100];

	void OnEnable()
	{
		instance = this;
		showing = false;

		// Input
		actionEscape = InputSystem.actions.FindAction("Escape", false);
		actionClick = InputSystem.actions.FindAction("Select", false);
	}
	
	void Update()
	{
		// Adapt to camera
		var cameraTransform = Camera.main.transform;

		// Check if should toggle
		if (this.actionEscape.triggered)
			showing = !showing;

		// Enable/disable 
		if (showing != lastShowing)
		{
			lastShowing = showing;

			// Always show menu 0
			menu = 0;
			// Resetting lastMenu makes the content block below re-apply visibility on this same
			// frame, which also hides everything when the menu closes.
			lastMenu = -1;

			menuCamera.gameObject.SetActive(showing);

			if (showing)
			{
				subId = SubBehaviour.SubAt(cameraTransform.position);
				// Zero means no sub, so the code falls back to the local player's sub.
				if (subId == 0)
					subId = PControllerManager.me?.sub?.id?.Value ?? 0;

				var inSub = cameraTransform.position + cameraTransform.rotation * menuOffset;
				var inSubRot = cameraTransform.rotation;
				if (SubBehaviour.idToSub.TryGetValue(subId, out var subB))
				{
					lp = subB.transform.worldToLocalMatrix.MultiplyPoint(inSub);
					lr = Quaternion.Inverse(subB.transform.rotation) * inSubRot;
				}
				else
				{
					// Without a sub, the menu stays fixed in world space at this spawn pose.
					transform.position = lp = inSub;
					transform.rotation = lr = inSubRot;
				}
			}
		}

		if (lastMenu != menu)
		{
			lastMenu = menu;
			contentShared.SetActive(showing);
			contentMain.SetActive(showing && menu == 0);
			contentSettings.SetActive(showing && menu == 1);
		}

		// Align with sub
		if (showing)
		{
			if (subId != 0 && SubBehaviour.idToSub.TryGetValue(subId, out var subB))
			{
				transform.position = subB.transform.localToWorldMatrix.MultiplyPoint(lp);
				transform.rotation = subB.transform.rotation * lr;
			}

			// Interactables
			var ray = menuCamera.ScreenPointToRay(MouseFix.pos);
			// Hits up to 100 colliders within 8 units, triggers included. Only the nearest button
			// or slider among them is used.
			var cnt = Physics.RaycastNonAlloc(ray.origin, ray.direction, results, 8, ~0, QueryTriggerInteraction.Collide);
			RaycastHit? nearestHit = null;
			for (int i = 0; i < cnt; i++)
			{
				var r = results[i];
				if (r.collider.TryGetComponent<EscapeMenuButtonBehavior>(out var _) || r.collider.TryGetComponent<EscapeMenuDraggable>(out var _))
				{
					if (!nearestHit.HasValue || nearestHit.Value.distance > r.distance)
						nearestHit = r;
				}

			}
			// The targets clear their hovered flags in their own Update, so the flags must be set
			// again every frame.
			if (nearestHit != null && nearestHit.HasValue)
			{
				var c = nearestHit.Value.collider;
				if (c.TryGetComponent<EscapeMenuButtonBehavior>(out var b))
				{
					b.hovered = true;
					if (actionClick.WasPressedThisFrame())
						b.Click();
				}
				if (c.TryGetComponent<EscapeMenuDraggable>(out var d))
				{
					d.hovered = true;
					if (actionClick.WasPressedThisFrame())
					{
						// A drag follows only the slider the press started on. Releasing the
						// button clears that slider.
						clickedDraggable = d;
					}

					if (actionClick.IsPressed() && clickedDraggable == d)
						d.Click(nearestHit.Value.point);
				}
			}
			if (!actionClick.IsPressed())
			{
				clickedDraggable = null;
			}



			// Close the menu if the camera moved away from it
			var camPos = cameraTransform.position;
			var displace = camPos - transform.position;
			var dist = displace.magnitude;
			// Closes beyond 8 units. Between 4 and 8 units it stays open only while the camera
			// faces toward the menu. Because displace isn't normalized, at 5 units the cosine
			// between them must be at most -0.16.
			if (dist > 8 || (dist > 4 && Vector3.Dot(displace, cameraTransform.forward) > -0.8f))
			{
				showing = false;
			}
		}
	}
}
