/*
 * Renders a radar view as instanced dots. A disabled camera captures the surroundings into two
 * cubemaps, and BUFFER_SIZE mesh instances are drawn every frame with random unit-sphere
 * directions and both cubemaps bound. The maps alternate as primary and secondary: once a scan
 * period has elapsed, the secondary is re-rendered one face per frame over six frames. Then the
 * roles swap, the ping time and positions are recorded and a ping sound plays. Per-material colors
 * and dot settings are packed into a GraphicsBuffer each frame, and the scan period is
 * server-synced and can be offset by anyone.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Prototype_RadarCamCubemapExtras : NetworkBehaviour
{
    public Mesh mesh;
    public Shader dotInstanceCubeMapShader;
    public readonly SyncVar<float> scanTimeS = new(5f);
    public float blipDelayS = 0.01f;
    public float scale = 0.05f;
    public float forwardMax = 20f;
    public float randomness = 1f;
    public float zoom = 1f;
    public float dotScale = 0.1f;
    public float dotScaleMin = 0.01f;
    public float _MinScaleDist = 3f;
    public AudioClip pingSound;
    public float rejectionDist = 50f;
    public float maxDistance = 1.5f;
    public Color colorA;
    public float distA;
    public Color colorB;
    public float distB;
    public Color colorC;
    public float distC;
    public Color colorD;
    public float distD;
    public Vector3 roomBoundMax;
    public Vector3 roomBoundMin;
    
    private AudioSource audioSource;
    private GraphicsBuffer radarMaterialsBuffer;
    /// <summary>
    /// Both the number of instances drawn each frame and the number of stored sphere directions.
    /// </summary>
    private const int BUFFER_SIZE = 65536;
    private Camera cam;
    private float lastBlip;
    private GraphicsBuffer sphereSamplesBuffer;
    private RenderTexture cubemapA;
    private RenderTexture cubemapB;
    /// <summary>
    /// True while cubemapA is bound as _CubemapP; the other map is the one re-rendered during a
    /// capture.
    /// </summary>
    private bool cubemapAIsP = true;
    private RenderParams renderParams;
    /// <summary>
    /// 0 means idle; otherwise it is a single-bit face mask for RenderToCubemap, shifted from 1
    /// through 32 across the six faces.
    /// </summary>
    private int cubemapFaceFilter;
    private Vector3 posAtPulse;
    /// <summary>
    /// Radar position at the last two completed pulses; the shader receives the current offset from
    /// each.
    /// </summary>
    private Vector3 posAtLastPulse;

    [ServerRpc(RequireOwnership = false)]
    public void OffsetScanTime(float d)
    {
        // Clamped at zero here, and LateUpdate additionally floors the period to 0.01 s wherever
        // it is used.
        scanTimeS.Value = Mathf.Max(0f, scanTimeS.Value + d);
    }

    void OnEnable()
    {
        audioSource = GetComponent<AudioSource>();
        cam = GetComponent<Camera>();

        cam.enabled = false;
        cam.GetUniversalAdditionalCameraData().renderShadows = false;

        renderParams = new(new(dotInstanceCubeMapShader));

        cubemapA = new(512, 512, 32, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
        {
            dimension = TextureDimension.Cube,
            name = gameObject.name + " Render Texture A"
        };

        cubemapB = new(512, 512, 32, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear)
        {
            dimension = TextureDimension.Cube,
            name = gameObject.name + " Render Texture B"
        };

        // A stride of 12 bytes is one Vector3 of three floats.
        sphereSamplesBuffer = new(GraphicsBuffer.Target.Structured, BUFFER_SIZE, 12);
        List<Vector3> newSphereSamples = new();

        for (int i = 0; i < BUFFER_SIZE; i++)
        {
            Vector3 random = UnityEngine.Random.onUnitSphere;
            random = new(random.x, random.y, random.z);
            newSphereSamples.Add(random);
        }

        sphereSamplesBuffer.SetData(newSphereSamples, 0, 0, newSphereSamples.Count);

        radarMaterialsBuffer = new(GraphicsBuffer.Target.Structured, 512, 6 * 4);
        cubemapFaceFilter = 0;
        
        // Fills both cubemaps before the first draw, so neither map starts empty.
        StartRadarCapture();
    }

    void OnDisable()
    {
        cubemapA?.Release();
        cubemapB?.Release();
        sphereSamplesBuffer?.Release();
        radarMaterialsBuffer?.Release();
        Destroy(cubemapA);
        Destroy(cubemapB);
        Destroy(renderParams.material);
    }

    void LateUpdate()
    {
        Shader.SetGlobalVector("_RadarCamPosWS", cam.transform.position);
        Shader.SetGlobalFloat("_RadarCamFarPlane", cam.farClipPlane);
        Shader.SetGlobalFloat("_RadarCamNearPlane", cam.nearClipPlane);
        
        radarMaterialPropsSource.Clear();

        for (int i = 0; i < radarMaterialProps.Count; i++)
        {
            RadarMaterialProps c = radarMaterialProps[i];
            // A fully transparent color is sent as (-1, -1, -1) instead of its RGB, which no valid
            // color produces.
            if (c.color.a == 0)
                radarMaterialPropsSource.Add(new Vector3(-1f, -1f, -1f));
            else
                radarMaterialPropsSource.Add(new Vector3(c.color.r, c.color.g, c.color.b));
            
            // Second Vector3 per material, so material i occupies entries 2i and 2i+1.
            radarMaterialPropsSource.Add(new Vector3(c.dotShape, c.dotSize, c.pulsePeriod));
        }

        radarMaterialsBuffer.SetData(radarMaterialPropsSource);

        // Progress through the scan period. For example, 2.5 s after the last blip with a 5 s scan
        // gives 0.5, and reaching 1 starts a capture.
        float timeSinceBlip = Mathf.Clamp01((Time.time - lastBlip) / Mathf.Max(.01f, scanTimeS.Value));
        
        renderParams.layer = gameObject.layer;
        // A 20-unit box around the radar, which Unity uses to cull the instanced draw.
        renderParams.worldBounds = new(transform.position, 20 * Vector3.one);
        renderParams.material.SetFloat("_Scale", dotScale);
        renderParams.material.SetFloat("_MinScale", dotScaleMin);
        renderParams.material.SetFloat("_CurTime", Time.time);
        renderParams.material.SetBuffer("_RadarMaterialsBuffer", radarMaterialsBuffer);
        renderParams.material.SetBuffer("_SphereSamplesBuffer", sphereSamplesBuffer);
        renderParams.material.SetTexture("_CubemapP", cubemapAIsP ? cubemapA : cubemapB);
        renderParams.material.SetTexture("_CubemapS", cubemapAIsP ? cubemapB : cubemapA);
        renderParams.material.SetFloat("_PingStartTime", lastBlip);
        renderParams.material.SetFloat("_PingDelay", Mathf.Max(.01f, scanTimeS.Value));
        renderParams.material.SetFloat("_PingDistance", forwardMax);
        renderParams.material.SetFloat("_RejectionDist", rejectionDist);
        renderParams.material.SetFloat("_Zoom", zoom);
        renderParams.material.SetMatrix("_RadarLocalToWorldMatrix", transform.localToWorldMatrix);
        renderParams.material.SetMatrix("_RadarWorldToLocalMatrix", transform.worldToLocalMatrix);
        renderParams.material.SetVector("_RadarWorldPos", transform.position);
        renderParams.material.SetFloat("_MaxDistance", maxDistance);
        renderParams.material.SetVector("_WPOffsetOld", transform.position - posAtLastPulse);
        renderParams.material.SetVector("_WPOffset", transform.position - posAtPulse);
        renderParams.material.SetVector("_RoomBoundsMax", roomBoundMax);
        renderParams.material.SetVector("_RoomBoundsMin", roomBoundMin);
        renderParams.material.SetColor("_ColorA", colorA);
        renderParams.material.SetFloat("_DistA", distA);
        renderParams.material.SetColor("_ColorB", colorB);
        renderParams.material.SetFloat("_DistB", distB);
        renderParams.material.SetColor("_ColorC", colorC);
        renderParams.material.SetFloat("_DistC", distC);
        renderParams.material.SetColor("_ColorD", colorD);
        renderParams.material.SetFloat("_DistD", distD);
        renderParams.shadowCastingMode = ShadowCastingMode.Off;
        renderParams.material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry + 500;
        // Drawn every frame, whether or not a capture is in progress.
        Graphics.RenderMeshPrimitives(renderParams, mesh, 0, BUFFER_SIZE);
        
        if (cubemapFaceFilter == 0)
        {
            // Starting a capture returns at once, so the first face renders next frame.
            if (timeSinceBlip == 1f)
            {
                cubemapFaceFilter = 1;
                return;
            }
        }
        else
        {
            // Writes into the secondary map while the primary keeps being displayed.
            cam.RenderToCubemap(cubemapAIsP ? cubemapB : cubemapA, cubemapFaceFilter);
            cubemapFaceFilter <<= 1;

            // After faces 1, 2, 4, 8, 16 and 32 the mask reaches 64, so all six faces are done.
            if (cubemapFaceFilter == 64)
            {
                cubemapFaceFilter = 0;
                lastBlip = Time.time;
                // The fresh map becomes primary, and the lastBlip reset means the next capture
                // starts one scan period later.
                cubemapAIsP = !cubemapAIsP;
                // Shifts the pulse positions so _WPOffsetOld follows the previous map and
                // _WPOffset the new one.
                posAtLastPulse = posAtPulse;
                posAtPulse = transform.position;
                audioSource.PlayOneShot(pingSound);
            }
        }
    }

    void StartRadarCapture()
    {
        // Sets the same globals as LateUpdate, because this runs from OnEnable before any
        // LateUpdate.
        Shader.SetGlobalVector("_RadarCamPosWS", cam.transform.position);
        Shader.SetGlobalFloat("_RadarCamFarPlane", cam.farClipPlane);
        Shader.SetGlobalFloat("_RadarCamNearPlane", cam.nearClipPlane);
        
        cam.RenderToCubemap(cubemapA);
        cam.RenderToCubemap(cubemapB);
        
        // Both pulse positions start at the current position, so both shader offsets start at
        // zero.
        posAtPulse = transform.position;
        posAtLastPulse = transform.position;
        
        lastBlip = Time.time;
    }

    /// <summary>
    /// One entry per radar material; LateUpdate flattens each entry into two Vector3s.
    /// </summary>
    [System.Serializable]
    public struct RadarMaterialProps
    {
        public Color color;
        public float pulsePeriod;
        public int dotShape;
        public float dotSize;
    }

    public List<RadarMaterialProps> radarMaterialProps = new();
    /// <summary>
    /// Scratch list that LateUpdate clears and refills each frame.
    /// </summary>
    List<Vector3> radarMaterialPropsSource = new();
}
