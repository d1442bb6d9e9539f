/*
 * Server-side item printing: any client may call the server RPC with an item id, and the server
 * asks the printer under the same rendered sub tile to start a print. If it refuses, only the
 * caller is told. Otherwise the caller is told first, then a dropped item of that id is spawned at
 * the printer's print spot and handed to the printer. The async method then waits frame by frame
 * while the printer reports a running print.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

public class ItemPrintBehavior : NetworkBehaviour
{
    [ServerRpc(RequireOwnership = false)]
    public void TryPrintObject(int id, NetworkConnection caller = null)
    {
        // An async void call returns at its first await, so the RPC never waits for the print to
        // finish.
        TryPrintObjectAsync(id, caller);
    }

    async void TryPrintObjectAsync(int id, NetworkConnection caller)
    {
        var printer = GetComponentInParent<RenderedSubTile>().GetComponentInChildren<CompanyPrinterBehavior>();

        // The status RPC goes out before anything is spawned, so on refusal no item exists.
        if (!printer.StartPrintServer())
        {
            ClientPrintStatus(caller, false);
            return;
        }
        else
        {
            ClientPrintStatus(caller, true);
        }

        //spawn on server
        var go      = Instantiate(Stuff.DroppedObjectPrefab, printer.printSpot.position, printer.printSpot.rotation);
        var nob     = go.GetComponent<NetworkObject>();
        var drop    = go.GetComponent<DroppedItemBehavior>();
        var rst     = GetComponentInParent<RenderedSubTile>();
        // The dropped item is initialised with this tile's sub id and a single unit of the
        // requested id before Spawn, so clients receive it already set up.
        drop.InitializeServer(rst.subId.Value, printer.printSpot.position, new() { containerId = 0, count = 1, durability = 1, id = id });
        Spawn(nob);

        printer.SetPrintObjectServer(nob);

        //clientsync
        while (printer.printRunning.Value == true)
            await Awaitable.NextFrameAsync();
    }

    [TargetRpc]
    void ClientPrintStatus(NetworkConnection conn, bool success)
    {
        if (success)
        {
            var seat = Seat.MySeat(); 
            if (seat != null)
                seat.LeaveSeat();
        }
    }
}
