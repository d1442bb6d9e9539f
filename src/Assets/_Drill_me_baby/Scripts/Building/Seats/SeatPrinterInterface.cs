/*
 * Opens the printer UI, bound to the parent RenderedSubTile, when this seat becomes active and
 * closes it when the seat is left, acting only on changes.
 */
using UnityEngine;

public class SeatPrinterInterface :  Seat
{
    private bool prevWasActive = false;
    protected override void SeatUpdate()
    {
        if (wasActive != prevWasActive)
        {
            prevWasActive = wasActive;
            if (wasActive)
                PrinterUIRoot.activeRST = GetComponentInParent<RenderedSubTile>();
            PrinterUIRoot.instance.content.SetActive(wasActive);
        }
    }
}
