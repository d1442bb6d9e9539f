/*
 * Animates, fades and removes short-lived spray bubbles in Perform on every instance, while the
 * rest of Perform runs only for the owner. For the owner, it drives a sprayer aiming mode: the
 * mouse near the screen edge turns the view, the right hand follows a ray under the cursor, and
 * holding Select spawns bubbles and repairs hole triggers. Firing state reaches other clients
 * through SetIsFiring and the isFiring SyncVar. Bubbles the owner shoots are relayed by
 * ShootBubbleBroadcast to ShootBubbleObservers. Each bubble owns copied materials, which
 * DestroyBubble frees with it.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing.Helping;
using UnityEngine;
using UnityEngine.InputSystem;

public class PController_Sprayers : PController
{
    /// <summary>
    /// Points at the instance the local client owns; OnOwnershipClient sets it, and clears it only
    /// if it still points here.
    /// </summary>
    public static PController_Sprayers me;

    InputAction useAction;
    InputAction actionClick;
    PController_HandSync handSync;
    P_PlayerInvController inv;
    PController_Look lookController;
    public float fireDelay = 0.15f;
    public GameObject firePrefab;
    public float bubbleDuration = 1.5f;
    public float bubbleSpeed = 1.5f;
    float lastFireTime;
    public float repairDelay = 0.3f;
    public float lastRepair;
    public LayerMask handCollisionMask;
    PController_HeldItemRenderer heldItemRenderer;
    public Color startColor;
    public Color endColor;
    /// <summary>
    /// Holds spawn time, bubble object, its own bubble-material copy and travel direction, read
    /// positionally as Item1 to Item4.
    /// </summary>
    public List<(float, GameObject, Material, Vector3)> bubbles = new List<(float, GameObject, Material, Vector3)>();
    public readonly SyncVar<bool> isFiring = new SyncVar<bool>();
    RaycastHit[] raycastHits = new RaycastHit[100];
    bool ownerIsFiring;

    /// <summary>
    /// The owner reads its local flag at once, because its own change reaches the SyncVar only
    /// after the server applies the RPC.
    /// </summary>
    public bool IsFiring => !IsOwner ? isFiring.Value : ownerIsFiring;

    [ServerRpc]
    void SetIsFiring(bool val)
    {
        isFiring.Value = val;
    }

    void OnEnable()
    {
        useAction = InputSystem.actions.FindAction("ADS");
        actionClick = InputSystem.actions.FindAction("Select");
        handSync = GetComponent<PController_HandSync>();
        inv = GetComponent<P_PlayerInvController>();
        lookController = GetComponent<PController_Look>();
        heldItemRenderer = GetComponent<PController_HeldItemRenderer>();
    }

    void OnDisable()
    {
        // Frees every live bubble's objects and material copies when disabled, then empties the
        // list.
        foreach (var (_,go,mat,_) in bubbles) DestroyBubble(go, mat);
        bubbles.Clear();
    }

    public override void OnOwnershipClient(FishNet.Connection.NetworkConnection prevOwner)
    {
        if (IsOwner) me = this;
        else if (me == this) me = null;
    }

    public bool ShowWeldingHints => inv.UsableSelectedItem?.def?.Get<UseData>()?.useType == "sprayer_gun";

    public override bool ShouldLookInputBeActive()
    {
        // A null action counts as not pressed.
        if (!(useAction?.IsPressed() ?? false)) return false;
        if (inv.UsableSelectedItem?.def?.Get<UseData>()?.useType != "sprayer_gun") return false;
        if (Seat.anyActiveSeats) return false;
        if (DiegeticEscapeMenu.showing) return false;
        return true;
    }

    public override bool ShouldRun() => true;

    public override void Perform()
    {
        // Iterates backwards so that RemoveAt does not shift an unvisited entry into the current
        // index.
        for (var i = bubbles.Count - 1; i >= 0; i--)
        {
            var t = Mathf.Clamp01((Time.time - bubbles[i].Item1) / bubbleDuration);
            var go = bubbles[i].Item2;
            // The scale is min(1, 10t, 1.5 - 1.5t): it grows to full size by t = 0.1, holds until
            // t = 1/3, then shrinks to 0 at t = 1; for example, t = 0.05 gives 0.5 and t = 0.6
            // gives 0.6.
            go.transform.localScale = Mathf.Min(1f, t * 10f, 1.5f - t * 1.5f) * Vector3.one;
            go.transform.position += bubbles[i].Item4 * Time.deltaTime * bubbleSpeed;
            bubbles[i].Item3.SetColor("_Color", Color.Lerp(startColor, endColor, t));
            // The exact comparison works because Clamp01 returns exactly 1 once the elapsed time
            // reaches bubbleDuration.
            if (t == 1f)
            {
                DestroyBubble(go, bubbles[i].Item3);
                bubbles.RemoveAt(i);
            }
        }

        if (!IsOwner) return;

        var controllingCursor = mgr.activeLookInputController == this;
        CursorManager.SetCursorRequested(this, controllingCursor);
        var firing = controllingCursor && actionClick.IsPressed();
        // The RPC is sent only when the state changes, not every frame.
        if (firing != ownerIsFiring)
        {
            ownerIsFiring = firing;
            SetIsFiring(firing);
        }
        if (!controllingCursor) return;

        var screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var diffFromScreenCenter = MouseFix.pos - screenCenter;
        var invCornerRadiusProp = 0.2f;
        // Each axis divides its offset by half the smaller screen side; the effect is 0 below 0.8
        // and reaches 1 at 1.0, so at a height of 1080 an x offset of 500 gives (0.926 - 0.8) /
        // 0.2 ≈ 0.63.
        var screenHalfCenterWidth = Mathf.Min(Screen.width, Screen.height) * 0.5f;
        var diffCloseToEdgeMouseEffect = new Vector2(
            Mathf.Sign(diffFromScreenCenter.x) * Mathf.Clamp01((Mathf.Abs(diffFromScreenCenter.x) / screenHalfCenterWidth - (1f - invCornerRadiusProp)) / invCornerRadiusProp),
            Mathf.Sign(diffFromScreenCenter.y) * Mathf.Clamp01((Mathf.Abs(diffFromScreenCenter.y) / screenHalfCenterWidth - (1f - invCornerRadiusProp)) / invCornerRadiusProp)
        );
        lookController.overrideInput = diffCloseToEdgeMouseEffect * 4000 * Time.deltaTime;

        // The hand ray keeps the cursor's x but halves y and lowers it by 20% of the screen
        // height, clamped at 0; at a height of 1080, a cursor at y = 800 gives 184.
        var ray = mgr.ScreenPointToRay(new Vector2(MouseFix.pos.x, Mathf.Max(0, MouseFix.pos.y * 0.5f - Screen.height * 0.2f)));
        var hits = Physics.RaycastNonAlloc(ray, raycastHits, 1.0f, handCollisionMask, QueryTriggerInteraction.Collide);
        var rayDist = 0.6f;
        // Only the nearest non-trigger hit closer than 0.6 shortens the distance; player objects
        // and the physics proxy are skipped.
        for (var i = 0; i < hits; i++)
        {
            var hit = raycastHits[i];
            if (hit.collider.isTrigger || hit.distance >= rayDist
                || hit.collider.gameObject.GetComponentInParent<PControllerManager>() != null
                || hit.collider.gameObject.TryGetComponent<PControllerManager>(out _)
                || hit.collider.gameObject == mgr.physicsProxy.gameObject) continue;
            rayDist = hit.distance;
        }
        var dirScaleFactor = Mathf.Max(0.2f, Vector3.Dot(ray.direction, mgr.animator.transform.forward));
        // The hand distance is the smallest of the hit distance, 1 minus half the ray's upward
        // component, and 0.65 over its alignment with the body's forward direction, floored at
        // 0.2.
        var rhLocOrig = Mathf.Min(rayDist, 1 - 0.5f * Mathf.Clamp01(ray.direction.y), 0.65f / dirScaleFactor) * ray.direction;
        var rhLocOrigWP = ray.origin + rhLocOrig;
        handSync.MoveRightHandTo(rhLocOrigWP);

        var shouldFire = firing && Time.time - lastFireTime > fireDelay;
        // A lastRepair of 0 marks idle, so the first shot starts the clock and repair begins only
        // after repairDelay of continuous spraying.
        if (shouldFire && lastRepair == 0f) lastRepair = Time.time;
        var shouldRepair = firing && Time.time - lastRepair > repairDelay;

        var fireRay = mgr.ScreenPointToRay(MouseFix.pos);
        // The fire ray keeps the cursor direction but starts at the head.
        fireRay.origin = mgr.headTransform.position;
        rayDist = 5;
        hits = Physics.SphereCastNonAlloc(fireRay, 0.5f, raycastHits, 5, handCollisionMask, QueryTriggerInteraction.Collide);
        for (var i = 0; i < hits; i++)
        {
            var hit = raycastHits[i];
            // This check comes before the filter below, which skips triggers; each hole trigger
            // within the 0.5-radius, 5-unit sweep gets a 0.075 tick and restarts the repair clock.
            if (shouldRepair
                && hit.collider.isTrigger && hit.collider.TryGetComponent<HoleBehavior>(out var hole))
            {
                hole.TickRepair(0.075f);
                lastRepair = Time.time;
            }
            if (hit.collider.isTrigger || hit.distance >= rayDist
                || hit.collider.gameObject.GetComponentInParent<PControllerManager>() != null
                || hit.collider.gameObject.TryGetComponent<PControllerManager>(out _)
                || hit.collider.gameObject == mgr.physicsProxy.gameObject) continue;
            rayDist = hit.distance;
        }

        // The spray comes from the held item's TipPoint child when one exists, otherwise from the
        // hand target.
        var tip = heldItemRenderer.renderedGo == null ? null : heldItemRenderer.renderedGo.transform.Find("TipPoint");
        var sprayPos = tip == null ? rhLocOrigWP : tip.position;
        // The aim point sits at least 2 units out along the fire ray, even when a surface is
        // closer.
        var sprayDir = (fireRay.origin + fireRay.direction * Mathf.Max(2, rayDist) - sprayPos).normalized;
        heldItemRenderer.overrideFwd = mgr.SubLocalDir(sprayDir);

        if (shouldFire)
        {
            lastFireTime = Time.time;
            ShootBubble(sprayPos, sprayDir);
        }
        else if (Time.time - lastRepair > repairDelay)
        {
            lastRepair = 0;
        }
    }

    [ServerRpc]
    void ShootBubbleBroadcast(Vector3 pos, Vector3 dir)
    {
        ShootBubbleObservers(pos, dir);
    }

    [ObserversRpc]
    void ShootBubbleObservers(Vector3 pos, Vector3 dir)
    {
        // The owner already spawned this bubble locally before broadcasting.
        if (IsOwner) return;
        ShootBubble(pos, dir);
    }

    void ShootBubble(Vector3 pos, Vector3 dir)
    {
        // Only the owner broadcasts, so bubbles received by observers are not re-sent.
        if (IsOwner) ShootBubbleBroadcast(pos, dir);

        var bubble = Instantiate(firePrefab);
        bubble.transform.position = pos;
        // The bubble starts invisible; Perform grows it.
        bubble.transform.localScale = Vector3.zero;
        var bubbleRenderer = bubble.GetComponent<Renderer>();
        // A per-bubble material copy keeps Perform's colour lerp from affecting other bubbles.
        var bubbleMaterial = bubbleRenderer.material = Instantiate(bubbleRenderer.sharedMaterial);
        // Both materials get the same index, and the counter advances only after the second one;
        // the counter is per instance and is not synced.
        bubbleMaterial.SetInt("_MeshIx", totalBubbleCount);
        var foam = bubble.transform.GetChild(0).GetComponent<Renderer>();
        var foamMaterial = foam.material = Instantiate(foam.sharedMaterial);
        foamMaterial.SetInt("_MeshIx", totalBubbleCount++);
        bubbles.Add((Time.time, bubble, bubbleMaterial, dir));
    }

    // a bubble's two materials are its own copies: they go with it
    void DestroyBubble(GameObject go, Material mat)
    {
        // After the material assignment in ShootBubble, the child's sharedMaterial is the foam
        // copy, so this frees it; a null object skips the lookup.
        if (go != null) Destroy(go.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial);
        Destroy(mat);
        Destroy(go);
    }
    int totalBubbleCount;
}
