using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A grid where the map is divided into squares. Squares can have buildings that hold water.
/// This represents how much water is in each square.
/// </summary>
public class WaterGrid {
    public static readonly int MAX_PER_CELL = 16;
    public static readonly byte FLAG_FLOOR = 1 << 0;
    public static readonly byte FLAG_WALL_F = 1 << 1;
    public static readonly byte FLAG_WALL_R = 1 << 2;
    public static readonly int SEGMENT_EXTERIOR = -1;

    public Dictionary<Vector3Int, byte> tileToFlags = new Dictionary<Vector3Int, byte>();
    public Dictionary<Vector3Int, int> tileToSegmentId = new Dictionary<Vector3Int, int>();

    public Dictionary<int, int> segmentPumpRates = new Dictionary<int, int>();

    public List<Vector3Int> floorPositions = new List<Vector3Int>();
    public HashSet<Vector3Int> interior = new HashSet<Vector3Int>();
    public List<SegmentData> segments = new List<SegmentData>();

    public Dictionary<int, Dictionary<int, SegmentEdge>> edges = new Dictionary<int, Dictionary<int, SegmentEdge>>();
    public Dictionary<int, Dictionary<int, SegmentEdge>> holeEdges = new Dictionary<int, Dictionary<int, SegmentEdge>>();

    private HashSet<Vector3Int> seen = new HashSet<Vector3Int>();
    private Vector3Int[] allDirs = new Vector3Int[] { Vector3Int.up, Vector3Int.down, Vector3Int.left, Vector3Int.right, Vector3Int.forward, Vector3Int.back };
    private Vector3Int[] planarDirs = new Vector3Int[] { Vector3Int.left, Vector3Int.right, Vector3Int.forward, Vector3Int.back };

    private HashSet<Vector2Int> seenEdges = new HashSet<Vector2Int>();
    private List<Vector3Int> curEdgeAndFlows = new List<Vector3Int>();
    private List<Vector3Int> nextEdgeAndFlows = new List<Vector3Int>();
    private Dictionary<int, Dictionary<int, SegmentEdge>>[] edgeLists = new Dictionary<int, Dictionary<int, SegmentEdge>>[2];

    private int nextSegment;
    private int ticks;
    public int waterTickCount;

    public class SegmentEdge {
        public int segmentFrom;
        public int segmentTo;
        public int maxFlow;
        public Vector3 localPosition = Vector3.zero;
        public Vector3 localDirection = Vector3.zero;
    }

    public class SegmentData {
        public int id;
        public int y;
        public int volume;
        public int water;
        public bool waterDirty;
    }

    public void AdjustHole(int segA, int segB, int deltaFlow) {
        Dictionary<int, SegmentEdge> edgesFromA = null;
        Dictionary<int, SegmentEdge> edgesFromB = null;
        // The exterior never gets a dictionary of its own, so an exterior hole is reachable only
        // from its interior segment.
        if (segA != SEGMENT_EXTERIOR && !holeEdges.TryGetValue(segA, out edgesFromA)) {
            edgesFromA = holeEdges[segA] = new Dictionary<int, SegmentEdge>();
        }
        if (segB != SEGMENT_EXTERIOR && !holeEdges.TryGetValue(segB, out edgesFromB)) {
            edgesFromB = holeEdges[segB] = new Dictionary<int, SegmentEdge>();
        }
        if (edgesFromA == null && edgesFromB == null) {
            //Both segments are exterior. This is an invalid edge.
            return;
        }
        SegmentEdge edge;
        if (edgesFromA == null) {
            edgesFromB.TryGetValue(segA, out edge);
        } else {
            edgesFromA.TryGetValue(segB, out edge); //This is the common case.
        }
        //If edge doesn't exist, and deltaFlow is positive, create it.
        if (deltaFlow > 0 && edge == null) {
            edge = new SegmentEdge {
                segmentFrom = segA,
                segmentTo = segB,
                maxFlow = 0,
            };
            // One object is stored under both keys, so an adjustment made from either end changes
            // the same maxFlow.
            if (edgesFromA != null) {
                edgesFromA[segB] = edge;
            }
            if (edgesFromB != null) {
                edgesFromB[segA] = edge;
            }
        }
        // A negative delta on an edge that doesn't exist is ignored.
        if (edge != null) {
            edge.maxFlow += deltaFlow;
            if (edge.maxFlow <= 0) {
                //Remove the directed adjacency relation from the neighbor to this one.
                edgesFromA?.Remove(segB);
                edgesFromB?.Remove(segA);
            }
        }
    }

    /// <summary>
    /// tile can be any position, not necessarily on an edge.
    /// </summary>
    public void AdjustPump(Vector3Int tile, int deltaFlow) {
        int segment;
        if (!tileToSegmentId.TryGetValue(tile, out segment) || segment == SEGMENT_EXTERIOR) {
            return;
        }
        int rate;
        // A missing key reads as 0, so the first adjustment sets the rate to deltaFlow.
        segmentPumpRates.TryGetValue(segment, out rate);
        segmentPumpRates[segment] = rate + deltaFlow;
    }

    public bool IsFlag(Vector3Int p, byte flag) {
        if (!tileToFlags.TryGetValue(p, out byte flags)) {
            return false;
        }
        return (flags & flag) != 0;
    }

    /// <summary>
    /// Each face between two tiles is stored once: a floor on the upper tile, an F wall on the back
    /// tile, an R wall on the left tile. Flow is therefore symmetric: from p to p+dir is blocked
    /// exactly when p+dir to p is. Any other direction is treated as blocked.
    /// </summary>
    public bool WaterCanFlowInDir(Vector3Int p, Vector3Int dir) {
        if (dir == Vector3Int.down) {
            return !IsFlag(p, FLAG_FLOOR);
        } else if (dir == Vector3Int.up) {
            return !IsFlag(p + Vector3Int.up, FLAG_FLOOR);
        } else if (dir == Vector3Int.forward) {
            return !IsFlag(p, FLAG_WALL_F);
        } else if (dir == Vector3Int.back) {
            return !IsFlag(p + Vector3Int.back, FLAG_WALL_F);
        } else if (dir == Vector3Int.left) {
            return !IsFlag(p + Vector3Int.left, FLAG_WALL_R);
        } else if (dir == Vector3Int.right) {
            return !IsFlag(p, FLAG_WALL_R);
        }
        return false;
    }

    /// <summary>
    /// The bounds are 1 size larger than needed, so the water can always use the max bounds for
    /// flood fill.
    /// </summary>
    public (Vector3Int, Vector3Int) GetMinMax() {
        bool first = true;
        Vector3Int min = Vector3Int.zero;
        Vector3Int max = Vector3Int.zero;
        // With no tiles this returns (zero, zero); MarkAllSegments returns before calling it in
        // that case.
        foreach (var p in tileToFlags.Keys) {
            if (first) {
                first = false;
                min = new Vector3Int(p.x - 1, p.y - 1, p.z - 1);
                max = new Vector3Int(p.x + 1, p.y + 1, p.z + 1);
            } else {
                min = new Vector3Int(Mathf.Min(min.x, p.x - 1), Mathf.Min(min.y, p.y - 1), Mathf.Min(min.z, p.z - 1));
                max = new Vector3Int(Mathf.Max(max.x, p.x + 1), Mathf.Max(max.y, p.y + 1), Mathf.Max(max.z, p.z + 1));
            }
        }
        return (min, max);
    }

    /// <summary>
    /// This is possibly the most complex piece of code in this project. It's expensive.
    /// 
    /// Break the graph into connected segments, using tileToFlags as input.
    /// 
    /// Pass 1: Use floodfill algorithm to find all interior tiles.
    /// UpdateInteriorFloors()
    /// 
    /// Pass 2: Use a second floodfill algorithm to segment the graph into fully connected segments that
    /// can hold water and flow with each other.
    /// 
    /// Pass 3: Create adacency relationships to represent flow between the segments.
    /// </summary>
    public void MarkAllSegments() {
        if (tileToFlags.Count == 0) {
            return;
        }
        //Adding a border around all tiles that the water can use for the flood fill.
        (Vector3Int min, Vector3Int max) = GetMinMax();
        UpdateInteriorFloors(min, max);
        tileToSegmentId.Clear();
        string msg = "Interior segments creation log\n";
        // Interior holds every tile reachable in 3D from an enclosed floor, not only floors. The
        // planar fill splits it into one-level segments.
        foreach (Vector3Int p in interior) {
            //Flood fill.
            if (!tileToSegmentId.ContainsKey(p)) {
                if (FloodFillToExterior(p, planarDirs, min, max)) {
                    Debug.LogError($"p={p} is both interior and exterior.");
                }
                // Ids are handed out in the same order segments are appended, so segments[id] is
                // the segment with that id. TickWater relies on this.
                int segment = nextSegment++;
                //Using seen from flood fill.
                foreach (Vector3Int seenPosition in seen) {
                    tileToSegmentId[seenPosition] = segment;
                }
                segments.Add(new SegmentData {
                    id = segment,
                    volume = seen.Count,
                    water = 0,
                    y = p.y
                });
                msg += $"seg={segment} y={p.y} volume={seen.Count}\n";
                seen.Clear();
            }
        }
        Debug.Log(msg);
        edges.Clear();
        for (int x = min.x; x <= max.x; x++) {
            for (int z = min.z; z <= max.z; z++) {
                // Stops one short of max.y because p+up is read.
                for (int y = min.y; y < max.y; y++) {
                    Vector3Int p = new Vector3Int(x, y, z);
                    Vector3Int dir = Vector3Int.up;
                    if (!tileToSegmentId.TryGetValue(p, out int segA)) {
                        continue;
                    }
                    if (!tileToSegmentId.TryGetValue(p + dir, out int segB)) {
                        continue;
                    }
                    if (!WaterCanFlowInDir(p, dir)) {
                        continue;
                    }
                    //We know it can flow up, so make the adjacency relationship if it does not exist.
                    if (!edges.TryGetValue(segA, out Dictionary<int, SegmentEdge> edgesFromA)) {
                        edgesFromA = edges[segA] = new Dictionary<int, SegmentEdge>();
                    }
                    if (!edges.TryGetValue(segB, out Dictionary<int, SegmentEdge> edgesFromB)) {
                        edgesFromB = edges[segB] = new Dictionary<int, SegmentEdge>();
                    }
                    if (!edgesFromA.TryGetValue(segB, out SegmentEdge edge)) {
                        // The same object is stored under both keys. maxFlow counts the open
                        // vertical tile pairs between the two segments: three open tiles give 3.
                        edge = edgesFromA[segB] = edgesFromB[segA] = new SegmentEdge {
                            segmentFrom = segA,
                            segmentTo = segB,
                            maxFlow = 0,
                        };
                    }
                    edge.maxFlow++;
                }
            }
        }
    }

    /// <summary>
    /// Iterate over all floor positions and count the positions in each open area from the frontier.
    /// This method updates interior.
    /// </summary>
    private void UpdateInteriorFloors(Vector3Int borderMin, Vector3Int borderMax) {
        interior.Clear();
        floorPositions.Clear();

        foreach (var kvp in tileToFlags) {
            Vector3Int p = kvp.Key;
            if ((kvp.Value & FLAG_FLOOR) != 0) {
                floorPositions.Add(p);
            }
        }

        for (int i = 0; i < floorPositions.Count; i++) {
            Vector3Int p = floorPositions[i];
            // Floors already swept into interior by an earlier fill need no second fill.
            if (!interior.Contains(p)) {
                if (FloodFillToExterior(p, allDirs, borderMin, borderMax)) {
                    //Remove regions that touch the outside from floorPositions.
                    foreach (Vector3Int seenPosition in seen) {
                        // Scans from the end so RemoveAt does not shift entries still to be
                        // checked. Floors before i were kept as interior, and flow is symmetric,
                        // so none of them can be in an exterior region.
                        for (int j = floorPositions.Count - 1; j >= i; j--) {
                            if (floorPositions[j] == seenPosition) {
                                floorPositions.RemoveAt(j);
                            }
                        }
                    }
                    i--; //The floor at i went too: test the one that took its place.
                } else {
                    foreach (Vector3Int seenPosition in seen) {
                        interior.Add(seenPosition);
                    }
                }
                seen.Clear();
            }
        }
    }

    /// <summary>
    /// Returns if touching the bounds from the floodfill.
    /// </summary>
    private bool FloodFillToExterior(Vector3Int p, Vector3Int[] dirs, Vector3Int borderMin, Vector3Int borderMax) {
        // Depth first, in the order of a recursive fill, on a stack of (tile, next direction): a large room would overflow the call stack.
        Stack<(Vector3Int, int)> stack = new Stack<(Vector3Int, int)>();
        // The caller must have cleared seen; tiles already in it are treated as visited.
        stack.Push((p, 0));
        seen.Add(p);
        while (stack.Count > 0) {
            (Vector3Int cur, int d) = stack.Pop();
            for (; d < dirs.Length; d++) {
                Vector3Int dir = dirs[d];
                Vector3Int newP = cur + dir;
                // If not seen and there is no barrier, continue the flood fill to the neighbors.
                if (WaterCanFlowInDir(cur, dir) && !seen.Contains(newP)) {
                    // Check bounds.
                    if (newP.x <= borderMin.x || newP.y <= borderMin.y || newP.z <= borderMin.z ||
                        newP.x >= borderMax.x || newP.y >= borderMax.y || newP.z >= borderMax.z) {
                        // The bounds are exclusive, so reaching the padding layer counts as
                        // exterior. The fill stops here with seen holding only part of the region,
                        // which the caller clears.
                        return true;
                    }
                    // The resume point is pushed before the neighbor, so the neighbor is popped
                    // first, as in a recursive fill.
                    stack.Push((cur, d + 1));
                    stack.Push((newP, 0));
                    seen.Add(newP);
                    break;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The water simulation tick. This method updates segments and holes, both flow channels
    /// in which the volume of segments is changed from water flow.
    /// </summary>
    public bool TickWater() {
        ticks++;
        // Water runs on every 10th call only; the result tells whether this call ran a step.
        if (ticks % 10 != 0) {
            return false;
        }
        waterTickCount++;
        //Go from the highest segment number.
        for (int segment = nextSegment - 1; segment >= 0; segment--) {
            // Order is by id, not by height.
            SegmentData a = segments[segment];
            //Edges:
            //This is for each of the neighbors that are lower.

            //Iterate over edges (typically basins) and holes (typically pumps/drains).
            edgeLists[0] = edges;
            edgeLists[1] = holeEdges;
            foreach (Dictionary<int, Dictionary<int, SegmentEdge>> lists in edgeLists) {
                if (lists.TryGetValue(segment, out Dictionary<int, SegmentEdge> edgesForThisSegment)) {
                    foreach (SegmentEdge edge in edgesForThisSegment.Values) {
                        //An edge is a unique pair of nabor segments.
                        int segmentId = edge.segmentTo == segment ? edge.segmentFrom : edge.segmentTo;
                        if (segmentId < 0) {
                            continue;
                        }
                        SegmentData b = segments[segmentId];
                        // Each pair is visited from both ends, but water only falls from the
                        // higher b into the lower a.
                        if (b.y <= a.y) {
                            continue; //Only move down.
                        }
                        // Free space 8, b.water 20 and maxFlow 5 move 5.
                        int amount = Mathf.Min(a.volume * MAX_PER_CELL - a.water, b.water, edge.maxFlow);
                        if (amount <= 0) {
                            continue;
                        }
                        b.waterDirty = a.waterDirty = true;
                        b.water -= amount;
                        a.water += amount;
                    }
                }
            }
            //Holes:
            if (holeEdges.TryGetValue(segment, out var edgesFromThisSegment)) {
                seenEdges.Clear();
                foreach (SegmentEdge edge in edgesFromThisSegment.Values) {
                    int segmentId = edge.segmentTo == segment ? edge.segmentFrom : edge.segmentTo;
                    if (segmentId >= 0) {
                        continue; //Holes only have an exterior neighbor.
                    }
                    int flowCapacity = edge.maxFlow;
                    curEdgeAndFlows.Clear();
                    nextEdgeAndFlows.Clear();
                    //From the one external edge, we push the filling area as we consume water. This is
                    //the desired effect - the area that is in contact with the water is the one
                    //that is filled first.
                    curEdgeAndFlows.Add(new Vector3Int(SEGMENT_EXTERIOR, segment, edge.maxFlow));
                    //Until the required water is consumed or the exterior is filled
                    while (true) {
                        //Iterate over the current set of edges to select the edge with least capacity remaining.
                        for (int i = 0; i < curEdgeAndFlows.Count; i++) {
                            Vector3Int v = curEdgeAndFlows[i];
                            if (v.y == SEGMENT_EXTERIOR) {
                                continue; //Skip the external segment.
                            }
                            //Process the edge. This inserts edges to nextEdgeAndFlows.
                            Vector2Int edgePair = new Vector2Int(Mathf.Min(v.x, v.y), Mathf.Max(v.x, v.y));
                            // The same pair can be queued twice in one wave; only the first is
                            // processed.
                            if (seenEdges.Contains(edgePair)) {
                                continue;
                            }
                            seenEdges.Add(edgePair);
                            SegmentData b = segments[v.y];
                            int bAvailableVolume = b.volume * MAX_PER_CELL - b.water;
                            //Split the remaining capacity between the remaining edges.
                            int flowPerEdge = curEdgeAndFlows.Count - i;
                            int flowToTransfer = Mathf.Min(bAvailableVolume, flowCapacity / flowPerEdge);
                            if (flowToTransfer > 0) {
                                flowCapacity -= flowToTransfer;
                                b.water += flowToTransfer;
                                b.waterDirty = true;
                                if (flowCapacity <= 0) {
                                    break;
                                }
                            }
                            // Flooding spreads through vertical edges and interior holes
                            // regardless of height.
                            foreach (Dictionary<int, Dictionary<int, SegmentEdge>> lists in edgeLists) {
                                if (lists.TryGetValue(v.y, out var edgesFromV)) {
                                    foreach (var bToC_pair in edgesFromV) {
                                        int flow = Mathf.Min(bToC_pair.Value.maxFlow, v.z);
                                        Vector2Int edgePairOther = new Vector2Int(Mathf.Min(v.y, bToC_pair.Key), Mathf.Max(v.y, bToC_pair.Key));
                                        if (!seenEdges.Contains(edgePairOther) && bToC_pair.Key != SEGMENT_EXTERIOR) {
                                            nextEdgeAndFlows.Add(new Vector3Int(v.y, bToC_pair.Key, flow));
                                        }
                                    }
                                }
                            }
                        }
                        //No more reachable edges to fill.
                        if (nextEdgeAndFlows.Count == 0) {
                            break;
                        }
                        //Set curEdgeAndFlows to nextEdgeAndFlows and sort to fill the segment with the
                        //least water remaining.
                        var temp = curEdgeAndFlows;
                        temp.Clear();
                        curEdgeAndFlows = nextEdgeAndFlows;
                        nextEdgeAndFlows = temp;
                        // Least headroom first, so the even split gives the leftovers to the
                        // entries that can hold them.
                        curEdgeAndFlows.Sort((a, b) =>
                            Mathf.Min(a.z, segments[a.y].volume * MAX_PER_CELL - segments[a.y].water).CompareTo(
                            Mathf.Min(b.z, segments[b.y].volume * MAX_PER_CELL - segments[b.y].water)));
                    }
                }
            }
        }
        //Pumps:
        foreach (var kvp in segmentPumpRates) {
            // Keys come from tileToSegmentId, so they index segments. Zero or negative net rates
            // drain nothing.
            SegmentData seg = segments[kvp.Key];
            if (kvp.Value <= 0) {
                continue;
            }
            if (seg.water <= 0) {
                continue;
            }
            // The rate can exceed the water present, so water is clamped at 0.
            seg.water = Mathf.Max(0, seg.water - kvp.Value);
            seg.waterDirty = true;
        }
        //Precedence rules: Fill a segment with more physical water. Assuming that pressure inside
        //a segment is simulated perfectly and water between segments is not meaningfully compressed
        //by pressure, we can do partial fills regardless of the edge's flow capacity.
        for (int segment = 0; segment < nextSegment; segment++) {
            SegmentData a = segments[segment];
            curEdgeAndFlows.Clear();
            if (holeEdges.TryGetValue(segment, out var edgesFromA)) {
                foreach (SegmentEdge edge in edgesFromA.Values) {
                    int other = edge.segmentFrom == segment ? edge.segmentTo : edge.segmentFrom;
                    // Only interior holes between segments on the same level are equalized here.
                    // Falling between levels happens in the first pass.
                    if (other != SEGMENT_EXTERIOR && a.y == segments[other].y) {
                        curEdgeAndFlows.Add(new Vector3Int(edge.segmentFrom, edge.segmentTo, edge.maxFlow));
                    }
                }
            }
            if (curEdgeAndFlows.Count == 0) {
                continue;
            }
            // Largest capacity first.
            curEdgeAndFlows.Sort((a, b) => -a.z.CompareTo(b.z));
            foreach (Vector3Int abCapacity in curEdgeAndFlows) {
                //Intentional instability: Always pick the higher segment as the source.
                float aLevel = (float)a.water / (a.volume * MAX_PER_CELL);
                int otherSegment = abCapacity.x == segment ? abCapacity.y : abCapacity.x;
                SegmentData b = segments[otherSegment];
                float bLevel = (float)b.water / (b.volume * MAX_PER_CELL);
                if (aLevel <= bLevel) {
                    continue;
                }
                // Volume 2 with 20 water against volume 1 with 4 gives 24 / 48 = 0.5, so the
                // targets are 16 and 8 and 4 units move.
                float targetLevel = (float)(a.water + b.water) / ((a.volume + b.volume) * MAX_PER_CELL);
                //Destination segment, B, is always below the target level.
                int targetWaterAmountA = Mathf.FloorToInt(a.volume * MAX_PER_CELL * targetLevel);
                int targetWaterAmountB = Mathf.FloorToInt(b.volume * MAX_PER_CELL * targetLevel);
                // Flooring the targets leaves rounding remainders in the source.
                int amount = Mathf.Min(a.water - targetWaterAmountA, abCapacity.z, targetWaterAmountB - b.water);
                if (amount <= 0) {
                    continue;
                }
                a.water -= amount;
                b.water += amount;
                a.waterDirty = b.waterDirty = true;
            }
        }
        return true;
    }
}
