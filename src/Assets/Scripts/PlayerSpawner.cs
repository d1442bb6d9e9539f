/*
 * Networked spawner run by the controller. It picks a session player who has customization info,
 * has no PControllerManager and is off a 15-second cooldown, then instantiates and spawns the
 * player prefab at printSpot. While the print runs, printObject holds that object, and LateUpdate
 * pins it to the spot and sets a Y cutoff on its cloned materials from the arm animation's last
 * print height. Once PrintT reaches 1, ownership passes to the client. Sync vars carry the print
 * start time and state to peers, and shouldBeActive switches the camera point's priority.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PlayerSpawner : NetworkBehaviour
{
    public static PlayerSpawner instance;
    
    public GameObject playerPrefab;
    public Transform printSpot;

    public PlayerSpawnerArmAnimation playerSpawnerArmAnimation;

    public int camPriorityAfterLevelStart;
    public float enableTime;
    CameraPoint cameraPoint;
    int camPriorityInitial;

    public readonly SyncVar<float> printStartTimeServer = new(-1000);
    public readonly SyncVar<bool> shouldBeActive = new(true);
    public readonly SyncVar<bool> printRunning = new();
    public readonly SyncVar<NetworkObject> printObject = new();

    /// <summary>
    /// Keyed by client id, this holds the Time.time of each client's last spawn attempt, which is
    /// used for the 15-second cooldown.
    /// </summary>
    Dictionary<int, float> lastClientSpawnTime = new();

    /// <summary>
    /// Non-null while a spawn is in progress. FixedUpdate won't start another spawn until it is
    /// cleared.
    /// </summary>
    NetworkConnection playerBeingSpawned;

    private void OnEnable()
    {
        instance = this;
        enableTime = Time.time;
        cameraPoint = GetComponent<CameraPoint>();
        camPriorityInitial = cameraPoint.priority;
        printRunning.OnChange += (pval, nval, asServer) =>
        {
        };
        // When the print object changes, the previous object's cutoff is cleared so it renders
        // fully.
        printObject.OnChange += (pval, nval, asServer) =>
        {
            if (pval != null)
            {
                foreach (var matClone in pval.gameObject.GetClonedChildMaterials())
                {
                    matClone.SetInt("_PrintYCutoffSet", 0);
                    matClone.SetFloat("_PrintYCutoff", 1e9f);
                }
            }
        };
        shouldBeActive.OnChange += (pval, nval, asServer) =>
        {
            cameraPoint.priority = nval ? camPriorityInitial : camPriorityAfterLevelStart;
        };
    }

    private void FixedUpdate()
    {
        if (!IsClientInitialized)
        {
            return;
        }
        if (!IsController)
        {
            return;
        }
        if (playerBeingSpawned != null)
        {
            return;
        }
        if (shouldBeActive.Value == false)
        {
            return;
        }
        // Waits one second after enable before spawning anyone.
        if (Time.time - enableTime < 1)
        {
            return;
        }

        NetworkConnection connToSpawn = null;
        foreach (var pInfo in SessionInfo.instance.playerInfos)
        {
            if (pInfo.customizationInfo == null) continue;
            bool hasMgr = PControllerManager.TryGet(pInfo.clientId, out var pmgr);
            // The cooldown has passed when the client has no recorded attempt or its last attempt
            // is over 15 seconds old.
            bool timeCooldownPassed = !lastClientSpawnTime.TryGetValue(pInfo.clientId, out var lastTime) || lastTime < Time.time - 15;

            if (!hasMgr && timeCooldownPassed)
            {
                // Stamped before spawning, so a client is picked at most once per 15 seconds. Only
                // the first eligible player is taken per tick.
                lastClientSpawnTime[pInfo.clientId] = Time.time;
                connToSpawn = pInfo.conn;
                break;
            }
        }

        if (connToSpawn == null)
        {
            return;
        }
        Debug.Log($"Starting spawn for connToSpawn={connToSpawn}");
        TrySpawnPlayerAsync(connToSpawn);
    }

    /// <summary>
    /// Runs across frames. The caller doesn't await it, and playerBeingSpawned keeps runs from
    /// overlapping.
    /// </summary>
    async void TrySpawnPlayerAsync(NetworkConnection conn)
    {
        playerBeingSpawned = conn;
        printRunning.Value = true;
        var pgo = Instantiate(playerPrefab, printSpot.position, printSpot.rotation);
        var pmgr = pgo.GetComponent<PControllerManager>();
        // If the connection has no player info, the prefab's customization value is kept.
        if (SessionInfo.TryGetPlayerInfo(conn, out var pinfo))
        {
            pmgr.playerCustomization.Value = pinfo.customizationInfo;
        }
        Debug.Log($"Spawning player with pmgr.playerCustomization.Value={pmgr.playerCustomization.Value}");
        var nob = pgo.GetComponent<NetworkObject>();
        // Spawned with no owner. Ownership is given only after the print completes.
        Spawn(nob, null);

        printStartTimeServer.Value = Time.time;
        printObject.Value = nob;

        
        
        // Polls once per frame until print progress reaches 1.
        while (PrintT < 1)
        {
            await Awaitable.NextFrameAsync();
        }
        
        nob.GiveOwnership(conn);
        playerBeingSpawned = null;
        printObject.Value = null;
        printRunning.Value = false;
    }
    
    /// <summary>
    /// Progress from 0 to 1 is the elapsed time since print start divided by MAX_FRAMES / 24
    /// seconds. With 240 frames, that is 10 seconds.
    /// </summary>
    public float PrintT => Mathf.Clamp01((Time.time - ServerTimeManager.ToLocalTime(printStartTimeServer.Value)) / (PlayerSpawnerArmAnimation.MAX_FRAMES / 24f));

    private void LateUpdate()
    {
        var printT = PrintT;

        if (printObject.Value != null)
        {
            printObject.Value.transform.position = printSpot.transform.position;
            foreach (var matClone in printObject.Value.gameObject.GetClonedChildMaterials())
            {
                // At full progress the cutoff is cleared. Otherwise it sits 0.3 below the arm's
                // lastPrintY.
                if (printT == 1)
                {
                    matClone.SetInt("_PrintYCutoffSet", 0);
                    matClone.SetFloat("_PrintYCutoff", 1e9f);
                }
                else
                {
                    matClone.SetInt("_PrintYCutoffSet", 1);
                    matClone.SetFloat("_PrintYCutoff", playerSpawnerArmAnimation.lastPrintY - 0.3f);
                }
            }
        }
    }
}
