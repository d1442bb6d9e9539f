/*
 * Draws a cloud of instanced floating specks around the main camera in two passes, one with the
 * floater material and one with the shiner material. It also feeds the shaders up to 128
 * world-space boxes built from each sub's water floor heights. OnEnable fills GPU buffers once
 * with random positions and random unit vectors. Update then re-centres the cloud ahead of the
 * camera, rebuilds the boxes, publishes them as global shader properties and issues both draws.
 * Both draws read the buffers made in OnEnable and released in OnDisable.
 */
using FishNet.Example.ColliderRollbacks;
using FishNet.Object;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class FloaterManager : MonoBehaviour
{
    public Material floaterMaterial;
    public Material shinerMaterial;
    public float radius;
    public int count;
    public Mesh mesh;
    /// <summary>
    /// Each box is (world centre, forward half-extent, right half-extent, up extent), rebuilt every
    /// frame.
    /// </summary>
    List<(Vector3, Vector3, Vector3, Vector3)> exclusionCubes = new List<(Vector3, Vector3, Vector3, Vector3)>();
    /// <summary>
    /// Floor cells already covered by a merged box; cleared after each sub so cells of one sub
    /// never block cells of another.
    /// </summary>
    HashSet<Vector3Int> subFloorsAdded = new HashSet<Vector3Int>();
    Camera cam;
    /// <summary>
    /// Instance count the position buffer was sized for, so later edits to count only take effect
    /// on the next OnEnable.
    /// </summary>
    int cachedCount;
    /// <summary>
    /// Shader property names for the 128 box slots, formatted once instead of every frame.
    /// </summary>
    List<(string, string, string, string, string)> propNames = new List<(string, string, string, string, string)>();

    GraphicsBuffer posBuffer;
    GraphicsBuffer rotBuffer;
    int rotBufferSize;
    RenderParams floaterRenderParams, shinerRenderParams;

    void OnEnable()
    {
        // Stride 12 is one Vector3 of three floats per instance; positions fall in a cube from 0
        // to radius on each axis.
        posBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, count, 12);
        cam = Camera.main;

        var vecList = new List<Vector3>();
        for (int i = 0; i < count; i++)
            vecList.Add(new Vector3(UnityEngine.Random.Range(0, radius), UnityEngine.Random.Range(0, radius), UnityEngine.Random.Range(0, radius)));

        posBuffer.SetData(vecList);

        // A pool of 1000 random unit vectors, passed to the shiner material together with its size
        // as _NormalCount.
        rotBufferSize = 1000;
        vecList.Clear();
        rotBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, rotBufferSize, 12);
        for (int i = 0; i < rotBufferSize; i++)
            vecList.Add(UnityEngine.Random.onUnitSphere);

        rotBuffer.SetData(vecList);

        floaterRenderParams = new RenderParams(floaterMaterial);
        shinerRenderParams = new RenderParams(shinerMaterial);

        cachedCount = count;
    }

    void OnDisable()
    {
        posBuffer?.Release();
        rotBuffer?.Release();
    }

    private void Update()
    {
        if (cam != null)
            transform.position = cam.transform.position + cam.transform.forward * radius * 0.4f;

        var camPos = cam != null ? cam.transform.position : transform.position;

        exclusionCubes.Clear();
        foreach (var sub in SubBehaviour.idToSub.Values)
        {
            if (sub == null)
                continue;
            var floorToHeight = sub.waterRenderer.floorToHeight;
            // Greedily merges equal-height cells into rectangles: from an uncovered cell, grow
            // along +x, then add +z rows while every cell across the width has the same height.
            // Each side is capped at 100 cells.
            foreach ((var pos, var height) in floorToHeight)
            {
                if (subFloorsAdded.Contains(pos))
                    continue;


                Vector2Int size = Vector2Int.one;
                for (int i = 1; i < 100; i++)
                {
                    if (floorToHeight.TryGetValue(pos + new Vector3Int(i, 0, 0), out int otherHeight) && otherHeight == height)
                        size += new Vector2Int(1, 0);
                    else
                        break;
                }

                for (int i = 1; i < 100; i++)
                {
                    bool bad = false;
                    for (int j = 0; j < size.x; j++)
                    {
                        if (!floorToHeight.TryGetValue(pos + new Vector3Int(j, 0, i), out int otherHeight) || otherHeight != height)
                        {
                            bad = true;
                            break;
                        }
                    }
                    if (bad) break;
                    size += new Vector2Int(0, 1);
                }
                for (int i = 0; i < size.x; i++)
                    for (int j = 0; j < size.y; j++)
                        subFloorsAdded.Add(pos + new Vector3Int(i, 0, j));


                // Centre of the cell rectangle in the water renderer's local space; cells (0,0,0)
                // to (2,0,1) give size (3,2) and centre (1,0,0.5).
                var centerPos = (Vector3)pos + new Vector3((size.x - 1) * 0.5f, 0, (size.y - 1) * 0.5f);

                var waterT = sub.waterRenderer.transform;
                // Forward and right vectors are half-widths scaled by the renderer's world scale,
                // while the up vector spans the full floor height.
                var cube = (waterT.localToWorldMatrix.MultiplyPoint(centerPos), waterT.lossyScale.z * waterT.forward * size.y * 0.5f, waterT.lossyScale.x * waterT.right * size.x * 0.5f, waterT.lossyScale.y * waterT.up * height);


                // Boxes centred farther than radius from the camera are dropped.
                if ((cube.Item1 - camPos).magnitude < radius)
                    exclusionCubes.Add(cube);
            }
            subFloorsAdded.Clear();
        }
            

        if (propNames.Count == 0)
            for (int i = 0; i < 128; i++)
                propNames.Add(($"_ExclusionBoxCenter{i}", $"_ExclusionBoxForwardN{i}", $"_ExclusionBoxRightN{i}", $"_ExclusionBoxUpN{i}", $"_ExclusionBoxDirLens{i}"));

        // Every slot is written each frame. Unused slots get a centre at -9999 and lengths of
        // 0.01, and boxes past the 128th are not sent.
        for (int i = 0; i < 128; i++)
        {
            Shader.SetGlobalVector(propNames[i].Item1, i < exclusionCubes.Count ? exclusionCubes[i].Item1 : Vector3.one * -9999);
            Shader.SetGlobalVector(propNames[i].Item2, i < exclusionCubes.Count ? exclusionCubes[i].Item2.normalized : Vector3.forward);
            Shader.SetGlobalVector(propNames[i].Item3, i < exclusionCubes.Count ? exclusionCubes[i].Item3.normalized : Vector3.right);
            Shader.SetGlobalVector(propNames[i].Item4, i < exclusionCubes.Count ? exclusionCubes[i].Item4.normalized : Vector3.up);
            // Lengths are packed as (right, up, forward), matching the order of the box's right,
            // up and forward axes.
            Shader.SetGlobalVector(propNames[i].Item5, i < exclusionCubes.Count ? new Vector3(exclusionCubes[i].Item3.magnitude, exclusionCubes[i].Item4.magnitude, exclusionCubes[i].Item2.magnitude) : Vector3.one * 0.01f);
        }


        // Culling bounds: a cube of side radius centred on the cloud.
        floaterRenderParams.worldBounds = new Bounds(transform.position, Vector3.one * radius);
        floaterRenderParams.layer = gameObject.layer;
        floaterRenderParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        floaterRenderParams.material.SetVector("_CenterPos", transform.position);
        floaterRenderParams.material.SetBuffer("_PosBuffer", posBuffer);
        floaterRenderParams.material.SetFloat("_Radius", radius);
        // Draws cachedCount instances of submesh 0, matching the size posBuffer was created with.
        Graphics.RenderMeshPrimitives(floaterRenderParams, mesh, 0, cachedCount);

        shinerRenderParams.worldBounds = new Bounds(transform.position, Vector3.one * radius);
        shinerRenderParams.layer = gameObject.layer;
        shinerRenderParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        shinerRenderParams.material.SetVector("_CenterPos", transform.position);
        shinerRenderParams.material.SetBuffer("_PosBuffer", posBuffer);
        // Only the shiner pass also receives the random unit vectors.
        shinerRenderParams.material.SetBuffer("_NormalBuffer", rotBuffer);
        shinerRenderParams.material.SetInt("_NormalCount", rotBufferSize);
        shinerRenderParams.material.SetFloat("_Radius", radius);
        Graphics.RenderMeshPrimitives(shinerRenderParams, mesh, 0, cachedCount);
    }
}
