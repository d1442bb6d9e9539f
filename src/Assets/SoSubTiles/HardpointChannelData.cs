/*
 * Sub-tile data entry that holds one integer channel number.
 */
using UnityEngine;

public class HardpointChannelData : SubTileData {
    public int Channel;
}
