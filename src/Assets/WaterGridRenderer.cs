/*
 * Builds and animates the visible water inside a sub from its water grid. On the first Update that
 * has interior cells, it groups cells into vertical columns keyed by a ground floor cell and gives
 * each floor a flat top plane. After that, each frame it eases those planes toward the water
 * level, sizes side quads on x and z faces, and keeps quads on interior cell faces that border
 * non-interior cells. All these quads share one pool. OnEnable must run before Update or
 * UnderSurface, since both read sub.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterGridRenderer : MonoBehaviour
{
	public int lastRenderedWaterTick = -1;

	// Assigned in inspector.
	public Material waterMaterial;
	public int waterLayer = 8;

	// Floor tops
	Dictionary<Vector3Int, Renderer> floorToTop = new Dictionary<Vector3Int, Renderer>();
	/// <summary>
	/// Maps each column cell to its ground floor cell, which is a key of floorToHeight.
	/// </summary>
	public Dictionary<Vector3Int, Vector3Int> cellToFloorPos = new Dictionary<Vector3Int, Vector3Int>();
	/// <summary>
	/// Number of cells stacked above each ground floor, itself included.
	/// </summary>
	public Dictionary<Vector3Int, int> floorToHeight = new Dictionary<Vector3Int, int>();
	/// <summary>
	/// Current eased water level per floor, in cells above the floor's y.
	/// </summary>
	public Dictionary<Vector3Int, float> floorToRenderedHeight = new Dictionary<Vector3Int, float>();

	// Water filling cell areas
	Dictionary<Vector3Int, Renderer> cellToTopQuad = new Dictionary<Vector3Int, Renderer>();
	/// <summary>
	/// Keyed by interior cell; a quad exists only while that face is exposed.
	/// </summary>
	Dictionary<Vector3Int, Renderer> cellToBottomQuad = new Dictionary<Vector3Int, Renderer>();

	// Exterior adjoining surfaces
	public HashSet<Vector3Int> exteriorLefts = new HashSet<Vector3Int>();
	/// <summary>
	/// Keyed by the cell whose +x face the quad covers; cellToForwardSideQuad does the same for +z.
	/// </summary>
	public Dictionary<Vector3Int, Renderer> cellToRightSideQuad = new Dictionary<Vector3Int, Renderer>();
	public HashSet<Vector3Int> exteriorBacks = new HashSet<Vector3Int>();
	public Dictionary<Vector3Int, Renderer> cellToForwardSideQuad = new Dictionary<Vector3Int, Renderer>();
	/// <summary>
	/// Disabled renderers waiting for reuse; GetSideQuad takes from the end.
	/// </summary>
	public List<Renderer> sideQuadPool = new List<Renderer>();

	#region Caching
	HashSet<Vector3Int>[] cellSets = new HashSet<Vector3Int>[2];
	Vector3Int[] dirs = new Vector3Int[2];
	#endregion

	/// <summary>
	/// A copy of waterMaterial with _FlowDir set to up, used by all pooled quads, while floor tops
	/// use waterMaterial itself.
	/// </summary>
	Material sideMaterial;
	SubBehaviour sub;
	// Called when any of this object's enabled ancestors changes activeSelf or activeInHierarchy states, even if this component itself is not activeSelf.
	// Called before Start when the object becomes active for the first time.
	void OnEnable()
	{
		sub = GetComponentInParent<SubBehaviour>();
		sideMaterial = Instantiate(waterMaterial);
		sideMaterial.SetVector("_FlowDir", Vector2.up);
	}

	// Called when any of this object's ancestors changes activeSelf or activeInHierarchy states, even if this component itself is not activeSelf.
	void OnDisable()
	{
	}

	/// <summary>
	/// Reused quads keep their old transform, so callers set position and rotation after taking
	/// one.
	/// </summary>
	Renderer GetSideQuad()
	{
		if (sideQuadPool.Count > 0)
		{
			var ret = sideQuadPool[sideQuadPool.Count - 1];
			sideQuadPool.RemoveAt(sideQuadPool.Count - 1);
			ret.enabled = true;
			ret.transform.parent = transform;
			return ret;
		}
		else
		{
			var ret = GameObject.CreatePrimitive(PrimitiveType.Quad);
			ret.name = "WaterSide";
			ret.transform.parent = transform;
			ret.layer = waterLayer;
			Destroy(ret.GetComponent<Collider>());
			var ren = ret.GetComponent<Renderer>();
			ren.material = sideMaterial;
			return ren;
		}
	}


	/// <summary>
	/// Where subLocal is a local position relative to the sub, not to its center of mass.
	/// </summary>
	public bool UnderSurface(Vector3 subLocal)
	{
		// Translate to sub-logical local position
		subLocal += sub.centerOfMass.Value;
		// x and z are rounded and y floored, because cells are centred on whole x and z but span y
		// to y+1. For example, (2.4, 3.7, -0.6) gives cell (2, 3, -1).
		var cell = new Vector3Int(Mathf.RoundToInt(subLocal.x), Mathf.FloorToInt(subLocal.y), Mathf.RoundToInt(subLocal.z));
		if (!cellToFloorPos.TryGetValue(cell, out var fpos))
		{
			// A cell with no column counts as under water; a column without a rendered height yet
			// does not.
			return true;
		}
		if (!floorToRenderedHeight.TryGetValue(fpos, out var height))
		{
			return false;
		}
		// For a floor at y=1 with rendered height 2.5, the surface is 3.5, so y=3.7 is above it.
		return subLocal.y < fpos.y + height;
	}

	void Update()
	{
		var waterGrid = sub.waterGrid;
		// Offsets by the centre of mass so that grid coordinates match the ones UnderSurface
		// builds.
		transform.localPosition = -sub.centerOfMass.Value;
		// Runs once, because once cellToFloorPos has entries this block is skipped.
		if (cellToFloorPos.Count == 0 && waterGrid.interior.Count > 0)
		{
			// Create floor quads.
			if (sub.IsController)
			{
				foreach (var c in waterGrid.interior)
				{
					if (!cellToFloorPos.ContainsKey(c))
					{
						// Add entire column at once
						var floor = c;
						// Walks down until it reaches a floor-flagged cell or one that sits
						// directly on an already mapped cell.
						while (!waterGrid.IsFlag(floor, WaterGrid.FLAG_FLOOR) && !cellToFloorPos.ContainsKey(floor + Vector3Int.down))
						{
							floor += Vector3Int.down;
						}
						var groundFloor = floor;
						// When resting on a mapped cell, the new cells join that cell's ground
						// floor, so the column's height grows.
						if (!waterGrid.IsFlag(floor, WaterGrid.FLAG_FLOOR) && !cellToFloorPos.TryGetValue(floor + Vector3Int.down, out groundFloor))
						{
							groundFloor = floor;
						}
						var col = 0;
						// Maps floor through c inclusive. Floor y=0 and c y=3 map four cells and
						// add 4 to the height.
						for (var pos = floor; pos.y <= c.y; pos += Vector3Int.up)
						{
							cellToFloorPos[pos] = groundFloor;
							col++;
						}
						floorToHeight.TryGetValue(groundFloor, out var h);
						floorToHeight[groundFloor] = h + col;
					}
				}
			}
			else
			{
				// Clients get the muxed heights
				foreach (var kv in floorToHeight)
				{
					// Rebuilds the cell map from each floor key and its height alone.
					for (var i = 0; i < kv.Value; i++)
					{
						cellToFloorPos[kv.Key + Vector3Int.up * i] = kv.Key;
					}
				}
			}

			// Collects non-interior cells at -z and -x of the interior, because UpdateSideRenderer
			// only covers a cell's +z and +x faces.
			foreach (var c in waterGrid.interior)
			{
				{
					var npos = c + Vector3Int.back;
					if (!waterGrid.interior.Contains(npos))
					{
						exteriorBacks.Add(npos);
					}
				}
				{
					var npos = c + Vector3Int.left;
					if (!waterGrid.interior.Contains(npos))
					{
						exteriorLefts.Add(npos);
					}
				}
			}

			foreach (var floor in floorToHeight.Keys)
			{
				// Create a floor plane.
				var go = new GameObject(string.Format("Floor {0}", floor));
				go.transform.parent = transform;
				go.transform.localPosition = floor;
				go.transform.localRotation = Quaternion.identity;
				var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
				q.transform.parent = go.transform;
				q.transform.localPosition = Vector3.zero;
				q.transform.localEulerAngles = new Vector3(90, 0, 0);
				q.layer = waterLayer;
				Destroy(q.GetComponent<Collider>());
				var qr = floorToTop[floor] = q.GetComponent<Renderer>();
				qr.enabled = false;
				qr.material = waterMaterial;
			}
		}

		// Lerp floors to their target height levels.
		foreach (var floor in floorToTop.Keys)
		{
			var qr = floorToTop[floor];
			var height = floorToHeight[floor];
			var sum = 0;
			for (int i = 0; i < height; i++)
			{
				if (waterGrid.tileToSegmentId.TryGetValue(floor + Vector3Int.up * i, out var segid))
				{
					var seg = waterGrid.segments[segid];
					var per = seg.water / seg.volume;
					// A cell whose share reaches 12 resets the sum as if every cell below it were
					// full.
					if (per >= 12)
					{
						sum = i * WaterGrid.MAX_PER_CELL;
					}
					sum += per;
				}
			}
			var target = sum / (float)WaterGrid.MAX_PER_CELL;
			floorToRenderedHeight.TryGetValue(floor, out var current);
			var diff = target - current;
			// Moves at 0.25 × max(1, diff × 20) cells per second without overshooting. A rise of
			// 0.5 moves at 2.5 per second, a rise of 0.02 at 0.25, and any fall at 0.25.
			var apply = current + Mathf.Sign(diff) * Mathf.Min(Mathf.Abs(diff), Time.deltaTime * 0.25f * Mathf.Max(1, diff * 20f));
			qr.transform.localPosition = Vector3.up * apply;
			floorToRenderedHeight[floor] = apply;
			qr.enabled = apply > 0;
		}

		// Do lefts.
		// Left faces only show for floors with an adjacent column (in the left direction)
		// and whose height differential is >0.
		cellSets[0] = waterGrid.interior;
		// Both passes cover interior cells as well as exterior ones, so faces between two interior
		// columns are drawn too.
		cellSets[1] = exteriorLefts;
		foreach (var set in cellSets)
		{
			foreach (var cell in set)
			{
				UpdateSideRenderer(cell, false);
			}
		}
		cellSets[1] = exteriorBacks;
		foreach (var set in cellSets)
		{
			foreach (var cell in set)
			{
				UpdateSideRenderer(cell, true);
			}
		}

		// Top/bottom setup.
		// Create bottom/top quads for new interior water cells.
		// Remove/disable these quads for any interior water cells that no longer exist.
		dirs[0] = Vector3Int.up;
		dirs[1] = Vector3Int.down;
		foreach (var cell in waterGrid.interior)
		{
			foreach (var dir in dirs)
			{
				var npos = cell + dir;
				var exposed = !waterGrid.interior.Contains(npos);
				var set = dir == Vector3Int.up ? cellToTopQuad : cellToBottomQuad;
				set.TryGetValue(cell, out var quad);
				if (exposed && quad == null)
				{
					set[cell] = quad = GetSideQuad();
					// Top quads sit at y+1 and bottom quads at y. Rotating 90° about x lays them
					// flat.
					quad.transform.localPosition = cell + (dir == Vector3Int.up ? Vector3Int.up : Vector3Int.zero);
					quad.transform.localEulerAngles = new Vector3(90, 0, 0);
				}
				if (!exposed && quad != null)
				{
					set.Remove(cell);
					quad.enabled = false;
					sideQuadPool.Add(quad);
				}
			}
		}
	}


	/// <summary>
	/// Draws the face between a cell and its +x or +z neighbour. The quad spans the two water
	/// surfaces, each clamped to the cell's own [y, y+1]. With cell y=2 and surfaces at 2.3 and
	/// 3.8, it covers 2.3 to 3, so its centre is 2.65 and its scale 0.7.
	/// </summary>
	void UpdateSideRenderer(Vector3Int cell, bool fwd)
	{
		float cmax = cell.y + 1;
		float cmin = cell.y;
		var valid = false;
		var cheight = cmax;
		if (cellToFloorPos.TryGetValue(cell, out var cfloor) && floorToRenderedHeight.TryGetValue(cfloor, out var crh))
		{
			cheight = cfloor.y + crh;
		}
		else
		{
			// A side with no column or rendered height counts as full to the cell top and forces
			// the quad to show.
			valid = true;
		}
		var nheight = cmax;
		var npos = cell + (fwd ? Vector3Int.forward : Vector3Int.right);
		if (cellToFloorPos.TryGetValue(npos, out var nfloor) && floorToRenderedHeight.TryGetValue(nfloor, out var nrh))
		{
			nheight = nfloor.y + nrh;
		}
		else
		{
			valid = true;
		}
		cheight = Mathf.Clamp(cheight, cmin, cmax);
		nheight = Mathf.Clamp(nheight, cmin, cmax);
		var hide = false;
		// Both sides full or both empty means the two levels match, so no face is needed.
		if (cheight >= cmax && nheight >= cmax)
		{
			hide = true;
		}
		if (cheight <= cmin && nheight <= cmin)
		{
			hide = true;
		}
		if (valid)
		{
			hide = false;
		}
		var set = fwd ? cellToForwardSideQuad : cellToRightSideQuad;
		if (hide)
		{
			if (set.TryGetValue(cell, out var r))
			{
				set.Remove(cell);
				r.enabled = false;
				sideQuadPool.Add(r);
			}
		}
		else
		{
			if (!set.TryGetValue(cell, out var qq))
			{
				set[cell] = qq = GetSideQuad();
				// Placed half a cell toward the neighbour. A 90° turn about y faces it along x.
				qq.transform.localPosition = cell + (fwd ? Vector3.forward : Vector3.right) * 0.5f;
				qq.transform.localEulerAngles = new Vector3(0, fwd ? 0 : 90, 0);
			}
			var lp = qq.transform.localPosition;
			var h = cheight * 0.5f + nheight * 0.5f;
			qq.transform.localPosition = new Vector3(lp.x, h, lp.z);
			var diff = Mathf.Max(cheight, nheight) - Mathf.Min(cheight, nheight);
			qq.transform.localScale = new Vector3(1, diff, 1);
		}
	}
}
