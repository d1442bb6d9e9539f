// The sub: tile prefabs (named by the tile data in src/Resources/SubTileDefinitions), the sub prefab, the hole prefab,
// and in the "Game" scene the tile loader, the sub spawner with its layout, the seabed and a rock.
using System.Collections.Generic;
using FishNet.Component.Transforming;
using FishNet.Object;
using UnityEngine;
using Piece = SubTiler.TilerPiece;
using Rot = SubTiler.TilerPiece.TilePieceRotation;

public static partial class Scenes
{
    // Layers (the project's collision matrix): the sub's rigidbody proxy collides with the terrain only.
    public const int TerrainLayer = 7, SubPhysLayer = 14;

    static GameObject subPrefab, holePrefab, proxyPrefab;
    // Bare tiles that the areas owning their behaviours (radar, hardpoint gun, lights) fill in their own prefab hooks.
    public static GameObject radarTilePrefab, gunHardpointTilePrefab, ceilingLightTilePrefab, helmTilePrefab;

    static partial void SubPrefabs()
    {
        for (var l = 0; l < 32; l++)
            if (l != TerrainLayer) Physics.IgnoreLayerCollision(SubPhysLayer, l);

        var hull = new Material { name = "SubHull" };
        SurfaceTile("SubFloorTile", true, new Vector3(0, -0.05f, 0), new Vector3(1, 0.1f, 1), hull);
        SurfaceTile("SubWallTile", false, new Vector3(0, 0.5f, 0.5f), new Vector3(1, 1, 0.1f), hull);
        helmTilePrefab = Tile("HelmTile");
        var seat = Obj("DriversSeat", helmTilePrefab.transform, typeof(DriversSeat));
        seat.transform.localPosition = new Vector3(0, 0.5f, 0);
        var ds = seat.GetComponent<DriversSeat>();
        ds.cameraPoint = Obj("CameraPoint", seat.transform, typeof(CameraPoint)).GetComponent<CameraPoint>();
        ds.cameraPoint.transform.localPosition = new Vector3(0, 1.1f, 0);
        ds.spot = Obj("Spot", seat.transform).transform;
        ds.rightHandSpot = Obj("RightHand", seat.transform).transform;
        ds.leftHandSpot = Obj("LeftHand", seat.transform).transform;
        radarTilePrefab = Tile("RadarTile");
        gunHardpointTilePrefab = Tile("GunHardpointTile");
        ceilingLightTilePrefab = Tile("CeilingLightTile");

        var rbProxy = Prefab("SubRbProxy", typeof(NetworkObject), typeof(Rigidbody), typeof(SubCollisionDetector));
        Obj("Piece Phys Root", rbProxy.transform).layer = SubPhysLayer;

        subPrefab = Prefab("Sub", typeof(NetworkObject), typeof(SubBehaviour), typeof(SubTiler), typeof(SubPhysics), typeof(SubHoleableTextureUpdater));
        var physics = subPrefab.GetComponent<SubPhysics>();
        physics.rbProxyPrefab = rbProxy;
        physics.acceleration = new Vector3(1, 2, 2);
        physics.bobStrength = 0.1f;
        physics.crashClips = new List<AudioClip> { new AudioClip { name = "Crash" } };
        physics.crashAudioSource = Obj("CrashAudio", subPrefab.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        Obj("WaterGridRenderer", subPrefab.transform, typeof(WaterGridRenderer)).GetComponent<WaterGridRenderer>().waterMaterial = new Material { name = "Water" };

        var spray = Prefab("WaterSpray", typeof(MeshRenderer));
        holePrefab = Prefab("Hole", typeof(NetworkObject), typeof(HoleBehavior), typeof(BoxCollider));
        var holeBox = holePrefab.GetComponent<BoxCollider>();
        holeBox.isTrigger = true;
        holeBox.size = new Vector3(0.75f, 0.35f, 0.75f);
        var hint = Obj("WeldHint", holePrefab.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        hint.sharedMaterial = new Material { name = "WeldHint" };
        holePrefab.GetComponent<HoleBehavior>().weldHint = hint;
        Obj("Leak", holePrefab.transform, typeof(LeakyWaterEmitterBehavior)).GetComponent<LeakyWaterEmitterBehavior>().sprayPrefab = spray;

        proxyPrefab = Prefab("NetworkTransformProxy", typeof(NetworkObject), typeof(NetworkTransform));
    }

    static GameObject Tile(string name) => Prefab(name, typeof(NetworkObject), typeof(RenderedSubTile));

    static void SurfaceTile(string name, bool floor, Vector3 center, Vector3 size, Material material)
    {
        var tile = Tile(name);
        tile.AddComponent<Holeable>().isFloor = floor;
        // The collider sits beside the Holeable: BulletExplosionBehavior takes the Holeable off the collider it overlaps.
        var box = tile.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        Obj("Mesh", tile.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = material;
    }

    static Piece P(int id, int x, int y, int z, Rot rot = Rot.ZPlus) => new Piece { id = id, pos = new Vector3Int(x, y, z), rot = rot };
    static Piece Grid(int gridId, int x, int y, int z, int sx, int sy, int sz) =>
        new Piece { id = SubSpawner.ID_GRID, pos = new Vector3Int(x, y, z), gridId = gridId, gridSize = new Vector3Int(sx, sy, sz) };

    // Tile ids of the data: 1 floor, 2 wall, 3 deck (3x6 floor and walls two cells high), 4 helm, 5 ceiling light, 6 radar,
    // 7 door, 8 light switch, 9 gunner seat, 35 gun hardpoint.
    // The sub: two decks (lower: two rooms joined by a doorway; upper: the helm, a switch, and a door into the front room with
    // the radar and the gunner seat), a roof, a gun on top.
    public static List<Piece> SubLayout() => new List<Piece>
    {
        P(3, 0, 0, 0), P(3, 0, 2, 0), Grid(1, 0, 4, 0, 3, 1, 6),
        Grid(2, 0, 0, 2, 1, 2, 1), Grid(2, 2, 0, 2, 1, 2, 1),
        P(4, 1, 2, 4), P(5, 1, 3, 2), P(6, 0, 2, 5), P(35, 1, 4, 3),
        Grid(2, 0, 2, 4, 1, 2, 1), Grid(2, 2, 2, 4, 1, 2, 1), P(7, 1, 2, 4), P(8, 0, 2, 4), P(9, 2, 2, 5),
    };

    static partial void SubScene()
    {
        var stuff = GameStuff();
        stuff.holePrefab = holePrefab;
        if (stuff.networkTransformProxyPrefab == null) stuff.networkTransformProxyPrefab = proxyPrefab;

        Obj("SubTileDefinitionLoader", null, typeof(SubTileDefinitionLoader));
        var spawner = Obj("SubSpawner", null, typeof(NetworkObject), typeof(SubSpawner)).GetComponent<SubSpawner>();
        spawner.subPrefab = subPrefab;
        spawner.isPlayerSub = true;
        spawner.debug_label = "Player sub";
        spawner.pieces = SubLayout();
        spawner.centerOfMass = new Vector3(1, 2, 2.5f);
        // Tile cell (x, y, z) lies at world (x - 1, y - 3, z - 2): the sub rests on the seabed (its top at y -3).
        spawner.transform.position = new Vector3(0, -1, 0.5f);
        // The level's damage: a hole in the upper deck's hull, and one in the deck floor over the lower back room.
        spawner.initialHoles = new List<Transform>
        {
            Obj("InitialHole hull", spawner.transform).transform, Obj("InitialHole deck", spawner.transform).transform,
        };
        spawner.initialHoles[0].position = new Vector3(-1.4f, 0.2f, 2f);
        spawner.initialHoles[1].position = new Vector3(0, -1, -1);

        Terrain("Seabed", new Vector3(0, -4, 0), new Vector3(60, 2, 60));
        Terrain("Rock", new Vector3(0, 2, 8), new Vector3(10, 10, 2));
    }

    static void Terrain(string name, Vector3 position, Vector3 size)
    {
        var go = Obj(name, null, typeof(BoxCollider));
        go.layer = TerrainLayer;
        go.transform.position = position;
        go.GetComponent<BoxCollider>().size = size;
    }
}
