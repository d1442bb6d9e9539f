/*
 * Lets a player at the tank camera point open the printer console in body mode and, from its print
 * button, ask the server to print a new player body. The server keeps trying to start the printer,
 * tells the caller whether it started, and spawns the body prefab at the print spot. It then hands
 * the body to the printer and waits for the print to end before giving the caller ownership. The
 * caller's print camera point is switched on during the print and off afterwards.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class SpawnPlayerAction : NetworkBehaviour
{
    private CameraPoint tankPoint;
    public CameraPoint printPoint;
    public CompanyPrinterBehavior printer;

    private InputAction actionSpawn;
    private PrintUICatItemSelection printUICatItemSelection;

    public GameObject playerPrefab;

    private void OnEnable()
    {
        tankPoint = GetComponent<CameraPoint>();
        actionSpawn = InputSystem.actions.FindAction("Interact");
    }

    private bool lastInTank;
    public void Update()
    {
        if (!printer.isActiveAndEnabled)
            return;
        bool inTank = tankPoint.IsCameraHere;
        // Acts only when the state changes, so the server RPC and the action-text override go out
        // once per enter or leave instead of every frame.
        if (inTank != lastInTank)
        {
            lastInTank = inTank;
            printer.UpdatePlayerInTank(inTank);
            InteractionDisplay.overrideActionText = inTank ? "Open Printer Console" : null;
        }
        if (tankPoint.IsCameraHere && actionSpawn.WasPressedThisFrame())
        {
            PrinterUIRoot.activeRST = GetComponentInParent<RenderedSubTile>();
            PrinterUIRoot.instance.content.SetActive(true);
            printUICatItemSelection = PrinterUIRoot.instance.content.GetComponentInChildren<PrintUICatItemSelection>();
            printUICatItemSelection.bodyMode = true;
        }
    }

    public void BodyPrintButtonClicked()
    {
        TrySpawnPlayer();
    }

    [ServerRpc(RequireOwnership =false)]
    private void TrySpawnPlayer(NetworkConnection caller = null)
    {
        TrySpawnPlayerAsync(caller);
    }

    private async void TrySpawnPlayerAsync(NetworkConnection caller)
    {
        bool started = false;
        // Starting fails while a print runs or the animator is not in Idle; ten tries 0.1 s apart
        // cover about one second before the caller is told it failed.
        for (int tries = 0; tries < 10; tries++)
        {
            if (printer.StartPrintServer())
            {
                started = true;
                break;
            }
            await Awaitable.WaitForSecondsAsync(0.1f);
        }
        if (!started)
        {
            ClientPrintStatus(caller, false);
            return;
        }
        ClientPrintStatus(caller, true);
        SetPrintLookClient(caller, true);

        var player = Instantiate(playerPrefab, printer.printSpot.position, printer.printSpot.rotation);
        var nob = player.GetComponent<NetworkObject>();

        Spawn(nob);
        printer.SetPrintObjectServer(nob);

        while (printer.printRunning.Value)
            await Awaitable.NextFrameAsync();

        // Ownership passes only after printRunning turns false, which the printer sets in
        // PrintFinished once its last print phase is reached.
        nob.GiveOwnership(caller);

        SetPrintLookClient(caller, false);
    }

    [TargetRpc]
    private void ClientPrintStatus(NetworkConnection conn, bool status)
    {
        // Closes the console only on success and only where printUICatItemSelection was set, which
        // is the client that opened it.
        if (status && printUICatItemSelection)
        {
            printUICatItemSelection.bodyMode = false;
            PrinterUIRoot.instance.content.SetActive(false);
            printUICatItemSelection = null;
        }
    }
    [TargetRpc]
    private void SetPrintLookClient(NetworkConnection conn, bool active)
    {
        printPoint.isActive = active;
    }
}
