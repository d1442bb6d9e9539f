/*
 * Moves a tutorial screen along stateLocations as its synced state advances, and shows only the
 * current state's screen once each 1.1-second move ends. On the controller, the first Update wires
 * buttons that set states 1, 2 and 4. In state 2, the controller advances to state 3 once every
 * shape deposit slot holds an item. Every peer restarts its move timer when the state value
 * changes.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TutorialScreenBehavior : NetworkBehaviour
{
    public float timeStateChanged = 0;
    public WorldCanvasButton btnState0;
    public WorldCanvasButton btnState1;
    public readonly SyncVar<int> state = new SyncVar<int>();
    public List<Transform> stateLocations;
    public List<GameObject> stateScreens;
    public List<ContainerSpawner> shapeDepositSlots;
    public List<ContainerSpawner> shapeSlots;
    public WorldCanvasButton btnAnimal1;
    public WorldCanvasButton btnAnimal2;
    public WorldCanvasButton btnAnimal3;
    public AudioSource movementAudioSource;

    int lastState = -1;
    bool lastIsMoving = true;
    public Transform suckT1;
    public Transform suckT2;
    public Transform suckT3;

    bool initialized = false;
    private void Update()
    {
        // This runs once. IsController is read only on this first frame, so button handlers exist
        // only where it was true then.
        if (!initialized)
        {
            initialized = true;
            if (IsController)
            {
                btnState0.onClick = () =>
                {
                    state.Value = 1;
                };
                btnState1.onClick = () =>
                {
                    state.Value = 2;
                };
                btnAnimal1.onClick = () =>
                {
                    state.Value = 4;
                };
            }

            state.OnChange += (pval, nval, asServer) =>
            {
                if (nval != pval)
                {
                    timeStateChanged = Time.time;
                }
            };
        }
        if (state.Value == 2 && IsController)
        {
            bool allFilled = true;
            foreach (var slot in shapeDepositSlots)
            {
                // A slot counts as filled when entry 0 of its container is non-null. An empty slot
                // list leaves allFilled true.
                if (slot.container[0] == null)
                {
                    allFilled = false;
                }
            }
            if (allFilled)
            {
                state.Value = 3;
                timeStateChanged = Time.time;
            }
        }
        
        var t = Mathf.Clamp01((Time.time - timeStateChanged) / 1.1f);
        var eased = t.EaseInOut();
        var isMoving = t < 1;
        // Screens and audio refresh only when the state or the moving flag changes. The starting
        // lastState of -1 forces the first pass.
        if (state.Value != lastState || isMoving != lastIsMoving)
        {
            lastState = state.Value;
            // The movement sound plays only on the transition from rest to moving.
            if (isMoving && !lastIsMoving)
            {
                movementAudioSource.Play();
            }
            lastIsMoving = isMoving;
            for (int i = 0; i < stateScreens.Count; i++)
            {
                stateScreens[i].SetActive(i == state.Value && !isMoving);
            }
        }
        
        if (state.Value > 0)
        {
            // State n moves from location n - 1 to n, e.g. state 2 goes from index 1 to 2.
            // stateLocations therefore needs at least state + 1 entries.
            var origLocation = stateLocations[state.Value - 1];
            var destLocation = stateLocations[state.Value];
            transform.position = Vector3.Lerp(origLocation.position, destLocation.position, eased);
        }
        else
        {
            transform.position = stateLocations[0].position;
        }
    }
}
