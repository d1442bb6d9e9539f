/*
 * Emits particles whose start times live in a ring buffer mirrored on the GPU, and draws them in
 * three instanced passes per system. OnEnable bakes the colour gradients and the position, scale
 * and rotation curves into 21-sample timeline buffers. Each frame, the first enabled system whose
 * Update runs sorts every enabled system by drawPriority and calls ProcessParticles on each.
 * ProcessParticles retires expired particles from the left end of the ring, appends new start
 * times at the right end and uploads them. It then renders the live span as a background pass, a
 * foreground pass and a depth-only pass.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

[ExecuteAlways]
public class TwoLayerParticleSystem : MonoBehaviour
{
    public int drawPriority = 0;
    public float particlesPerSecond;
    public Texture texture;
    public AnimationCurve XCurve, YCurve, ZCurve, scaleCurve, rotationCurve;
    public Gradient fgColor, bgColor;
    public float particleRotSpeed;
    public Mesh mesh;
    public float duration;

    /// <summary>
    /// Capacity of the start-time ring; ring indices wrap modulo this value.
    /// </summary>
    public readonly static int MAX_PARTICLE_COUNT = 1000;
    /// <summary>
    /// Timeline step: curves are sampled at 21 points t = 0, 0.05, ..., 1, and this step is passed
    /// to the shader as _TimeBucketSize.
    /// </summary>
    public readonly static float TIME_BUCKET_SIZE = 1.0f / 20.0f;

    public Material material;
    public float rotOffsetPerParticle;
    float lastEmissionTime;
    public float globalRotOffset;
    public bool emitting;

    /// <summary>
    /// CPU copy of the start-time ring, mirrored into bufferParticleEmitTimes.
    /// </summary>
    List<float> particleStartTimes;

    ComputeBuffer bufferParticleEmitTimes;
    ComputeBuffer bufferTimelineLocalPositions, bufferTimelineScales, bufferTimelineRotations, bufferTimelineColorBGs, bufferTimelineColorFGs;
    static List<TwoLayerParticleSystem> allSystems = new List<TwoLayerParticleSystem>();
    /// <summary>
    /// Frame on which all systems were last processed, shared by every instance so only one Update
    /// per frame does the work.
    /// </summary>
    static int lastDrawFrame = -1;

    private void OnEnable()
    {
        allSystems.Add(this);

        // A fresh enable starts with an empty ring, since left equal to right means nothing is
        // drawn.
        particleLeft = 0;
        particleRight = 0;

        // Must exist before InitializeBuffers runs, because that method fills it with
        // MAX_PARTICLE_COUNT zeros.
        particleStartTimes = new List<float>(MAX_PARTICLE_COUNT);
        InitializeBuffers();

        List<Vector3> vecList = new List<Vector3>();
        // Curves and gradients are sampled only here, so later edits to them show after the next
        // enable.
        for (int i = 0; i <= 20; i++)
        {
            float t = i / 20.0f;
            vecList.Add(fgColor.Evaluate(t).RGB());
        }
        bufferTimelineColorFGs.SetData(vecList);
        vecList.Clear();
        for (int i = 0; i <= 20; i++)
        {
            float t = i / 20.0f;
            vecList.Add(bgColor.Evaluate(t).RGB());
        }
        bufferTimelineColorBGs.SetData(vecList);

        vecList = new List<Vector3>();
        for (int i = 0; i <= 20; i++)
        {
            float t = i / 20.0f;
            vecList.Add(new Vector3(XCurve.Evaluate(t), YCurve.Evaluate(t), ZCurve.Evaluate(t)));
        }
        bufferTimelineLocalPositions.SetData(vecList);

        var scaleList = new List<float>();
        for (int i = 0; i <= 20; i++)
        {
            float t = i / 20.0f;
            scaleList.Add(scaleCurve.Evaluate(t));
        }
        bufferTimelineScales.SetData(scaleList);
        scaleList.Clear();
        for (int i = 0; i <= 20; i++)
        {
            float t = i / 20.0f;
            scaleList.Add(rotationCurve.Evaluate(t));
        }
        bufferTimelineRotations.SetData(scaleList);
    }

    void InitializeBuffers()
    {
        // Returns early while the buffers exist; OnDisable nulls them so the next enable allocates
        // new ones.
        if (bufferParticleEmitTimes != null)
            return;

        bufferParticleEmitTimes?.Release();
        bufferTimelineLocalPositions?.Release();
        bufferTimelineScales?.Release();
        bufferTimelineRotations?.Release();
        bufferTimelineColorBGs?.Release();
        bufferTimelineColorFGs?.Release();

        particleStartTimes.Clear();
        for (int i = 0; i < MAX_PARTICLE_COUNT; i++)
            particleStartTimes.Add(0f);

        // Strides are 4 bytes per float and 12 per Vector3 or RGB colour. The timeline buffers get
        // MAX_PARTICLE_COUNT slots, but OnEnable fills only the first 21.
        bufferParticleEmitTimes = new ComputeBuffer(MAX_PARTICLE_COUNT, 4, ComputeBufferType.Structured);
        bufferTimelineLocalPositions = new ComputeBuffer(MAX_PARTICLE_COUNT, 12, ComputeBufferType.Structured);
        bufferTimelineScales = new ComputeBuffer(MAX_PARTICLE_COUNT, 4, ComputeBufferType.Structured);
        bufferTimelineRotations = new ComputeBuffer(MAX_PARTICLE_COUNT, 4, ComputeBufferType.Structured);
        bufferTimelineColorBGs = new ComputeBuffer(MAX_PARTICLE_COUNT, 12, ComputeBufferType.Structured);
        bufferTimelineColorFGs = new ComputeBuffer(MAX_PARTICLE_COUNT, 12, ComputeBufferType.Structured);

        // Each pass gets its own material copy so per-pass settings such as _FG, _ZWrite and
        // renderQueue don't overwrite each other. Passes A and C use a tenth of the source
        // material's alpha threshold.
        renderParamsA = new RenderParams(Instantiate(material));
        var alphaThreshOfficial = material.GetFloat("_AlphaThreshold");
        renderParamsA.material.SetFloat("_AlphaThreshold", alphaThreshOfficial * 0.1f);

        renderParamsB = new RenderParams(Instantiate(material));

        renderParamsC = new RenderParams(Instantiate(material));
        renderParamsC.material.SetFloat("_AlphaThreshold", alphaThreshOfficial * 0.1f);
    }

    private void OnDisable()
    {
        allSystems.Remove(this);

        bufferParticleEmitTimes?.Release();
        bufferTimelineLocalPositions?.Release();
        bufferTimelineScales?.Release();
        bufferTimelineRotations?.Release();
        bufferTimelineColorBGs?.Release();
        bufferTimelineColorFGs?.Release();

        bufferParticleEmitTimes = null;
        bufferTimelineLocalPositions = null;
        bufferTimelineScales = null;
        bufferTimelineRotations = null;
        bufferTimelineColorBGs = null;
        bufferTimelineColorFGs = null;

        // Destroys the material copies made in InitializeBuffers.
        Destroy(renderParamsA.material);
        Destroy(renderParamsB.material);
        Destroy(renderParamsC.material);
    }

    RenderParams renderParamsA, renderParamsB, renderParamsC;
    void SetupRP(ref RenderParams rp, float time)
    {
        // Culling bounds of 500 units per side times the x scale, centred on the system.
        rp.worldBounds = new Bounds(transform.position, Vector3.one * 500 * transform.lossyScale.x);
        rp.layer = gameObject.layer;
        rp.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rp.material.SetTexture("_BaseMap", texture);
        rp.material.SetBuffer("_ParticleEmitTimes", bufferParticleEmitTimes);
        rp.material.SetBuffer("_TimelineLocalPositions", bufferTimelineLocalPositions);
        rp.material.SetBuffer("_TimelineScales", bufferTimelineScales);
        rp.material.SetBuffer("_TimelineRotations", bufferTimelineRotations);
        rp.material.SetBuffer("_TimelineColorBGs", bufferTimelineColorBGs);
        rp.material.SetBuffer("_TimelineColorFGs", bufferTimelineColorFGs);
        rp.material.SetFloat("_ParticleSystemTime", time);
        rp.material.SetFloat("_Duration", duration);
        rp.material.SetFloat("_TimeBucketSize", TIME_BUCKET_SIZE);
        rp.material.SetFloat("_ParticleRotSpeed", particleRotSpeed);
        rp.material.SetFloat("_RotOffsetGlobal", globalRotOffset);
        rp.material.SetFloat("_ScaleGlobal", transform.lossyScale.x);
        rp.material.SetFloat("_RotOffsetPerParticle", rotOffsetPerParticle);
        // The oldest live slot and the ring size are passed so the live span can be read from
        // _ParticleEmitTimes with wraparound.
        rp.material.SetInt("_StartIx", particleLeft);
        rp.material.SetInt("_ParticleMax", MAX_PARTICLE_COUNT);

        rp.material.SetMatrix("_ToWorld", transform.localToWorldMatrix);
    }

    /// <summary>
    /// Ring indices: particleLeft is the oldest live slot and particleRight is where emission
    /// continues from; both stay in 0 to MAX_PARTICLE_COUNT - 1.
    /// </summary>
    public int particleLeft;
    public int particleRight;

    public void ProcessParticles()
    {
        // At 0.01 particles per second or less, the system neither emits nor draws.
        if (particlesPerSecond <= 0.01f)
            return;
        if (!emitting)
        {
            // While not emitting, the emission clock is pinned to now, so no backlog of particles
            // bursts out when emitting turns on.
            lastEmissionTime = Time.time;
        }

        InitializeBuffers();

        float compareTime = 0.0f;
        // Outside play mode the time stays at 0.
        if (Application.isPlaying)
            compareTime = Time.time;

        // Drops particles from the left end that started more than duration seconds ago.
        while (particleLeft != particleRight && particleStartTimes[particleLeft] < compareTime - duration)
            particleLeft = (particleLeft + 1) % MAX_PARTICLE_COUNT;

        var secondsPerParticle = 1.0f / particlesPerSecond;
        var emitCount = 0;
        // Emits one particle per elapsed secondsPerParticle and stamps each at its due time. At 10
        // per second with 0.35 s elapsed, three are stamped at +0.1, +0.2 and +0.3, and 0.05 s
        // carries over.
        while (compareTime - lastEmissionTime > secondsPerParticle)
        {
            var timeToAdd = lastEmissionTime + secondsPerParticle;
            lastEmissionTime = timeToAdd;
            
            var ix = (particleRight + emitCount + 1) % MAX_PARTICLE_COUNT;
            // When the next slot would reach particleLeft, the particle is dropped, but its time
            // is still consumed.
            if (ix != particleLeft)
            {
                particleStartTimes[ix] = timeToAdd;
                emitCount++;
            }
        }

        if (emitCount > 0)
        {
            // Uploads the new stamps in at most two SetData calls. One covers the part that
            // wrapped to the start of the buffer, the other the part from particleRight toward the
            // end.
            var wraparoundCount = Mathf.Max(0, (particleRight + emitCount) - (MAX_PARTICLE_COUNT - 1));
            if (wraparoundCount > 0)
                bufferParticleEmitTimes.SetData(particleStartTimes, 0, 0, wraparoundCount);
            var nonWrappedCount = Mathf.Min(emitCount, MAX_PARTICLE_COUNT - 1 - particleRight);
            if (nonWrappedCount > 0)
                bufferParticleEmitTimes.SetData(particleStartTimes, particleRight, particleRight, nonWrappedCount);

            particleRight = (particleRight + emitCount) % MAX_PARTICLE_COUNT;
        }

        // Live count with wraparound: left 990 and right 5 give 5 - 990 + 1000 = 15 instances.
        var indexDist = particleRight - particleLeft;
        if (indexDist < 0)
            indexDist += MAX_PARTICLE_COUNT;
        if (indexDist == 0)
            return;

        // Background layer without depth writes. Each drawPriority step reserves three
        // render-queue slots, so passes of different systems don't interleave.
        SetupRP(ref renderParamsA, compareTime);
        renderParamsA.material.SetFloat("_FG", 0);
        renderParamsA.material.SetFloat("_ZWrite", 0);
        renderParamsA.material.renderQueue = 2100 + drawPriority * 3;
        Graphics.RenderMeshPrimitives(renderParamsA, mesh, 0, indexDist);

        // Foreground layer one queue slot later, so it draws over the background.
        SetupRP(ref renderParamsB, compareTime);
        renderParamsB.material.SetFloat("_FG", 1);
        renderParamsB.material.SetFloat("_ZWrite", 0);
        renderParamsB.material.renderQueue = 2101 + drawPriority * 3;
        Graphics.RenderMeshPrimitives(renderParamsB, mesh, 0, indexDist);

        // Blend Zero/One keeps the existing colour, so this last pass only writes the background
        // layer's depth.
        SetupRP(ref renderParamsC, compareTime);
        renderParamsC.material.SetFloat("_FG", 0);
        renderParamsC.material.SetFloat("_ZWrite", 1);
        renderParamsC.material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
        renderParamsC.material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
        renderParamsC.material.renderQueue = 2102 + drawPriority * 3;
        Graphics.RenderMeshPrimitives(renderParamsC, mesh, 0, indexDist);
    }

    private void TryProcessAllParticles()
    {
        // Only the first system whose Update runs in a frame proceeds; the others find
        // lastDrawFrame already set.
        if (lastDrawFrame >= Time.frameCount)
            return;
        lastDrawFrame = Time.frameCount;


        // Lower drawPriority values are processed, and so submitted, first.
        allSystems.Sort((a, b) => a.drawPriority.CompareTo(b.drawPriority));
        foreach (var sys in allSystems)
            sys.ProcessParticles();
    }

    private void Update()
    {
        TryProcessAllParticles();
    }
}
