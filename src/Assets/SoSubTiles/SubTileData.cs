/*
 * Empty serializable base type for per-tile data entries, which are looked up by concrete type.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class SubTileData {}
