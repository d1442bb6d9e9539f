/*
 * Per-tile settings that choose which debug outline SubSpawner draws, plus the box offset and size
 * used by cube outlines.
 */
using UnityEngine;

[System.Serializable]
public class SubTileDebugDrawData : SubTileData {
    public enum DebugDrawType {
        None, Floor, FloorSparse, Cube, CubeHigh,
    }
    [Header("SubTileDebugDrawData")]
    public DebugDrawType debugDrawType;
    public Vector3 offset = Vector3.zero;
    public Vector3 size = Vector3.one;
}
