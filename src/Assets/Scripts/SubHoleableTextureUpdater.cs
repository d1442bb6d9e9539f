/*
 * Builds one 3D R8 texture per sub that marks the cells near its holes. Callers fetch a sub's hole
 * list through GetHoles, which also flags the sub as changed. Each frame, Update rebuilds the byte
 * grid only for flagged subs or subs that have no grid yet. It sizes the grid from the sub's water
 * grid bounds, stamps a block around each hole and uploads the result.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubHoleableTextureUpdater : MonoBehaviour {
	public static SubHoleableTextureUpdater instance;
	public Dictionary<int, Texture3D> subToHoleTex = new Dictionary<int, Texture3D>();
	public Dictionary<int, List<HoleBehavior>> subtoHoles = new Dictionary<int, List<HoleBehavior>>();
	private HashSet<int> subsWithChangedHoles = new HashSet<int>();
	private Dictionary<int, byte[]> subToTexData = new Dictionary<int, byte[]>();

	/// <summary>
	/// Returns a 1x1x1 placeholder until Update has built the real texture, so callers always get a
	/// texture.
	/// </summary>
	public static Texture3D Get(int subId) {
		if (!instance.subToHoleTex.TryGetValue(subId, out var tex)) {
			tex = (instance.subToHoleTex[subId] = new Texture3D(1, 1, 1, TextureFormat.R8, mipChain: false));
			Debug.Log($"Hole texture - placeholder tex created for subId={subId}");
		}
		return tex;
	}

	public static List<HoleBehavior> GetHoles(int subId) {
		if (instance == null) {
			return null;
		}
		if (!instance.subtoHoles.TryGetValue(subId, out var holes)) {
			holes = (instance.subtoHoles[subId] = new List<HoleBehavior>());
		}
		// Handing out the list counts as a change, since the caller may edit it.
		instance.subsWithChangedHoles.Add(subId);
		return holes;
	}

	private void OnEnable() {
		instance = this;
	}

	private void OnDisable() {
		instance = null;
	}

	private void Update() {
		foreach (KeyValuePair<int, SubBehaviour> sub in SubBehaviour.idToSub) {
			// A sub is skipped only when it is unflagged and already has data, so a new sub is
			// always built once.
			if (!subsWithChangedHoles.Contains(sub.Key) && subToTexData.ContainsKey(sub.Key)) {
				continue;
			}
			List<HoleBehavior> holes = GetHoles(sub.Key);
			(Vector3Int, Vector3Int) minMax = sub.Value.waterGrid.GetMinMax();
			// Each water grid cell spans 8 texels per axis: bounds (0,0,0)-(2,1,3) give size
			// (16,8,24), which is 3072 bytes.
			Vector3Int size = (minMax.Item2 - minMax.Item1) * 8;
			int voxelCount = size.x * size.y * size.z;
			if (voxelCount == 0) {
				continue;
			}
			// The buffer and texture are rebuilt whenever the bounds change size.
			if (!subToTexData.TryGetValue(sub.Key, out var texData) || texData.Length != voxelCount) {
				texData = (subToTexData[sub.Key] = new byte[voxelCount]);
			}
			if (!subToHoleTex.TryGetValue(sub.Key, out var tex) || tex.width != size.x || tex.height != size.y || tex.depth != size.z) {
				if (size.magnitude > 0f) {
					tex = (subToHoleTex[sub.Key] = new Texture3D(size.x, size.y, size.z, TextureFormat.R8, mipChain: false));
					tex.name = $"HoleTex {sub.Key}";
					Debug.Log($"Hole texture - created tex for sub.Key={sub.Key} size={size}");
				}
			}
			if (tex == null) {
				continue;
			}
			// The buffer is cleared because it is reused, so holes that were removed no longer
			// show.
			for (int i = 0; i < texData.Length; i++) {
				texData[i] = 0;
			}
			int markedCount = 0;
			foreach (HoleBehavior hole in holes) {
				if (hole == null) {
					continue;
				}
				// Marks a 5x5x5 block centred on the hole's cell, and skips any cells that fall
				// outside the texture.
				for (int dx = -2; dx <= 2; dx++) {
					for (int dy = -2; dy <= 2; dy++) {
						for (int dz = -2; dz <= 2; dz++) {
							Vector3Int cell = new Vector3Int(dx, dy, dz) + hole.bbl.Value;
							if (cell.x >= 0 && cell.x < size.x && cell.y >= 0 && cell.y < size.y && cell.z >= 0 && cell.z < size.z) {
								// X-major layout, as SetPixelData expects: in a (16,8,24) grid,
								// cell (3,2,1) goes to 3+32+128=163.
								int index = cell.x + cell.y * size.x + cell.z * size.x * size.y;
								texData[index] = 127;
								markedCount++;
							}
						}
					}
				}
			}
			tex.SetPixelData<byte>(texData, 0);
			tex.Apply(updateMipmaps: false);
		}
		// Cleared after the loop because the GetHoles call inside the loop flags each sub it
		// visits; without this every sub would rebuild every frame.
		subsWithChangedHoles.Clear();
	}
}
