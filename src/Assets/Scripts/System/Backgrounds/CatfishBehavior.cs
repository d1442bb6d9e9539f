/*
 * Runs a repeating timeline for the catfish scene that is kept in step over the network: music, an
 * alarm, the mouth opening with lights growing, a breath-in, a laser with debris and fog, then a
 * wind-down. The controlling instance writes the cycle start time into a SyncVar. Every instance
 * converts that time to local time, works out a progress value t from 0 to 1, and passes it to
 * AnimMgr at 12 frames per second. Each block in Update asks AnimMgr whether the current frame
 * falls in its stretch, and uses subT and the one-shot flags to drive lights, particles, audio and
 * fog. OnEnable must run first, to collect the particles and audio sources and set their distance
 * falloff.
 */
using System.Collections.Generic;
using UnityEngine;
using FishNet.Object;
using FishNet.Object.Synchronizing;

public class CatfishBehavior : NetworkBehaviour
{
    /// <summary>
    /// Holds the server time at which the current cycle began. A value of -1 means no cycle has
    /// started, which makes Update use t = 1. Only the controlling instance writes this value, in
    /// Update.
    /// </summary>
    public readonly SyncVar<float> cycleBeginServerTime = new SyncVar<float>(-1);
    public AudioClip clipMusic;
    
    public TwoLayerParticleSystem particleBreathInA;
    public TwoLayerParticleSystem particleBreathInB;
    public TwoLayerParticleSystem particleLaser;
    public TwoLayerParticleSystem particleLaserDecorationA;
    public TwoLayerParticleSystem particleLaserDecorationB;
    public TwoLayerParticleSystem particleDebrisA;
    public TwoLayerParticleSystem particleDebrisB;
    public Animator catfishAnimator;
    public Light catfishLightA;
    public Light catfishLightB;
    public Light catfishLaserLight;
    public Transform catfishLaserLightMarkerStart;
    public Transform catfishLaserLightMarkerEnd;
    public float lightRange = 26;
    public GameObject goMusic;
    public GameObject goBossMusic;

    public AudioSource audioSourceSuck;
    public AudioSource audioSourceLaser;
    public AudioSource audioSourceRumble;
    public AudioSource audioSourceRocksFall;
    public AudioSource audioSourceAlarmA;
    public AudioSource audioSourceAlarmB;

    private List<AudioSource> musicSources   = new List<AudioSource>();
    private List<AudioSource> bossMusicSources = new List<AudioSource>();
    /// <summary>
    /// Filled in OnEnable with the six effect sources first, then musicSources, then
    /// bossMusicSources, in that order.
    /// </summary>
    private AudioSource[] allAudioSources;
    private TwoLayerParticleSystem[] allParticles;    

    AnimMgr animMgr;

    void OnEnable()
    {
        animMgr = new AnimMgr();

        allParticles = new []
        {
            particleBreathInA,
            particleBreathInB,
            particleLaser,
            particleLaserDecorationA,
            particleLaserDecorationB,
            particleDebrisA,
            particleDebrisB,
        };
        // Every effect starts switched off, and the timeline blocks in Update turn each one on
        // only inside its own stretch.
        foreach (var p in allParticles) p.emitting = false;

        goMusic.GetComponents<AudioSource>(musicSources);
        goBossMusic.GetComponents<AudioSource>(bossMusicSources);

        // Sized for the six fixed effect sources plus both music lists; for example, 3 music
        // sources and 2 boss sources give 11 slots.
        allAudioSources = new AudioSource[6 + musicSources.Count + bossMusicSources.Count];
        int j = 0;
        allAudioSources[j++] = audioSourceSuck;
        allAudioSources[j++] = audioSourceLaser;
        allAudioSources[j++] = audioSourceRumble;
        allAudioSources[j++] = audioSourceRocksFall;
        allAudioSources[j++] = audioSourceAlarmA;
        allAudioSources[j++] = audioSourceAlarmB;

        foreach (var src in musicSources) allAudioSources[j++] = src;
        // When this loop runs, the boss music slots are still null, so the null check skips them
        // along with any unassigned field. The boss sources get their own settings in the next
        // loop, with a spatial blend of 1.0 instead of 0.2.
        foreach (var src in allAudioSources)
        {
            if (src == null) continue;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 150f;
            src.maxDistance = 1000f;
            src.dopplerLevel = 0;
            src.spatialBlend = 0.2f;
        }
        foreach (var src in bossMusicSources)
        {
            allAudioSources[j++] = src;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 150f;
            src.maxDistance = 1000f;
            src.dopplerLevel = 0;
            src.spatialBlend = 1.0f;
        }
    }

    /// <summary>
    /// The last computed cycle progress, which CatfishMusicDebugMenu shows on screen.
    /// </summary>
    public static float debugT;
    
    void Update()
    {
        // A cycle lasts the music clip's length plus 32 seconds. With a 100 s clip, cycleLen is
        // 132 s and nFrames is 1584. The frame counts passed to IsInFrame after the music stretch
        // add up to 384, which is exactly 32 s at 12 frames per second.
        var cycleLen = clipMusic.length + 32;
        var nFrames = Mathf.RoundToInt(cycleLen * 12); // NOTE: nFrames should match AnimationClip.frameRate! Don't forget this or silliness ensues!
        
        // stop updating if we're sliding somewhere
        if (!LevelTransitionManager.LevelActive(2)) return;
		
        if (IsController)
		{
            // The controller starts a new cycle when none exists or when the previous one has run
            // past cycleLen. Other instances only read the synced value.
            if (cycleBeginServerTime.Value == -1 || Time.time - cycleBeginServerTime.Value > cycleLen)
            {
                cycleBeginServerTime.Value = Time.time;
            }
		}
        
        float t;
        if (cycleBeginServerTime.Value < 0)
        {
            t = 1f;
        }
        else
        {
            // The start stamp is converted with ServerTimeManager.ToLocalTime so it can be
            // compared with the local Time.time. For example, 33 s elapsed out of 132 gives t =
            // 0.25.
            var serverTime = ServerTimeManager.ToLocalTime(cycleBeginServerTime.Value);
            t = Mathf.Clamp01((Time.time - serverTime) / cycleLen);
        }

        debugT = t;
        
        // Must be called before the IsInFrame queries below, which run in a fixed order each
        // frame, each with its own frame count.
        animMgr.FrameBegin(t, nFrames);
        
        // Light ranges scale with the object's world X scale; a lightRange of 26 at scale 2 gives
        // 52.
        var hallwayScale = base.transform.lossyScale.x;
        var scaledLightRange = lightRange * hallwayScale;
        
        ////
        // start ambient music
        if (animMgr.IsInFrame(Mathf.RoundToInt(clipMusic.length * 12), out var oneShot1))
        {
            // On the flagged frame of the music stretch, the lights and the mouth are reset before
            // both sets of music start playing.
            if (oneShot1)
            {
                catfishLightA.enabled = false;
                catfishLightB.enabled = false;
                catfishLaserLight.enabled = false;
                catfishAnimator.SetBool("OpenMouth", false);
                
                foreach (var src in musicSources) src.Play();
                foreach (var src in bossMusicSources) src.Play();
            }
        }

        ////
        // alarm
        animMgr.IsInFrame(24);
        // The alarm sources start only on the frame flagged by oneShot2, not on every frame of the
        // 48.
        if (animMgr.IsInFrame(48, out var oneShot2))
        {
            if (oneShot2)
            {
                audioSourceAlarmA.Play();
                audioSourceAlarmB.Play();
            }
        }

        ////
        // catfish mouth
        
        if (animMgr.IsInFrame(24))
        {
            // mouth begins to open
            catfishAnimator.SetBool("OpenMouth", true);
            
            // light begins to grow
            catfishLightA.enabled = true;
            catfishLightB.enabled = true;
            // Over this stretch, subT ramps the mouth lights from 0 to half of scaledLightRange.
            // The next block carries them from half to full.
            catfishLightA.range = scaledLightRange * animMgr.subT * 0.5f;
            catfishLightB.range = scaledLightRange * animMgr.subT * 0.5f;
        }
        
        if (animMgr.IsInFrame(24, out var oShotStartSuck))
        {
            // breath sucking in
            particleBreathInA.emitting = true;
            particleBreathInB.emitting = true;
            audioSourceSuck.volume = 1f;
            catfishLightA.range = scaledLightRange * (0.5f + 0.5f * animMgr.subT);
            catfishLightB.range = scaledLightRange * (0.5f + 0.5f * animMgr.subT);
            // Play runs only on the one-shot frame, while volume and light ranges are set on every
            // frame of the stretch.
            if (oShotStartSuck)
            {
                audioSourceSuck.Play();
            }
        }

        if (animMgr.IsInFrame(24, out var oShotStartLaser))
        {
            // breath stops sucking it; laser begins to shoot
            audioSourceSuck.volume = Mathf.Clamp01(1f - animMgr.subT * 3);
            particleLaser.emitting = true;
            
            audioSourceLaser.volume = 1f;
            catfishLaserLight.enabled = true;
            catfishLaserLight.range = scaledLightRange * animMgr.subT;
            catfishLaserLight.transform.position = catfishLaserLightMarkerStart.position;
            // The laser light travels the first half of the way from the start marker to the end
            // marker here, and the second half in the next block.
            catfishLaserLight.transform.position = Vector3.Lerp(catfishLaserLightMarkerStart.position, catfishLaserLightMarkerEnd.position, animMgr.subT * 0.5f);
            
            if (oShotStartLaser)
            {
                audioSourceLaser.Play();
            }
        }

        if (animMgr.IsInFrame(24))
        {
            particleLaserDecorationA.emitting = true;
            particleLaserDecorationB.emitting = true;
            catfishLaserLight.transform.position = Vector3.Lerp(catfishLaserLightMarkerStart.position, catfishLaserLightMarkerEnd.position, 0.5f + animMgr.subT * 0.5f);
            // The fog range multiplier rises from 1 to 6 over this stretch, and falls back from 6
            // to 1 during the 48-frame close-down.
            CameraMgr.instance.fogRangeMult = 1 + animMgr.subT * 5;
        }

        if (animMgr.IsInFrame(72, out var oShotStartRumble))
        {
            particleDebrisA.emitting = true;
            particleDebrisB.emitting = true;
            audioSourceRocksFall.volume = 1f; 
            if (oShotStartRumble)
            {
                audioSourceRumble.Play();
                audioSourceRocksFall.Play();
            }
        }

        if (animMgr.IsInFrame(12))
        {
            particleBreathInA.emitting = false;
            particleBreathInB.emitting = false;
            // The mouth lights shrink from full range back to half range.
            catfishLightA.range = scaledLightRange * (1 - 0.5f * animMgr.subT);
            catfishLightB.range = scaledLightRange * (1 - 0.5f * animMgr.subT);
        }

        if (animMgr.IsInFrame(48, out var oShotLightOffA, out var oShotLightOffB))
        {
            catfishAnimator.SetBool("OpenMouth", false);
            particleBreathInA.emitting = false;
            particleBreathInB.emitting = false;
            particleLaser.emitting = false;
            particleLaserDecorationA.emitting = false;
            particleLaserDecorationB.emitting = false;
            // The mouth light range falls from half to zero within the first quarter of this
            // stretch; for example, subT 0.1 gives 0.3. The lights are disabled on the frame
            // flagged by the second out value.
            catfishLightA.range = scaledLightRange * Mathf.Clamp01(0.5f - animMgr.subT * 2);
            catfishLightB.range = scaledLightRange * Mathf.Clamp01(0.5f - animMgr.subT * 2);
            if (oShotLightOffB)
            {
                catfishLightA.enabled = false;
                catfishLightB.enabled = false;
            }
            audioSourceLaser.volume = 1 - animMgr.subT;
            // The laser light stays at full range until subT 0.25, then falls to zero by subT
            // 0.75.
            catfishLaserLight.range = scaledLightRange * Mathf.Clamp01(1.5f - animMgr.subT * 2);
            CameraMgr.instance.fogRangeMult = 1 + (1 - animMgr.subT) * 5;
        }

        if (animMgr.IsInFrame(12, out var oShotStopLaser, out var oShotLightOff))
        {
            particleDebrisA.emitting = false;
            particleDebrisB.emitting = false;
            audioSourceRumble.Stop();
            audioSourceLaser.Stop();
            // The rock-fall sound fades out over this stretch. It is stopped, and the laser light
            // disabled, on the frame flagged by the second out value.
            audioSourceRocksFall.volume = 1f - animMgr.subT; 
            catfishLaserLight.range = scaledLightRange * (0.5f - animMgr.subT * 0.5f);
            if (oShotLightOff)
            {
                catfishLaserLight.enabled = false;
                audioSourceRocksFall.Stop();
            }
        }

        if (animMgr.IsInFrame(72, out var oShotStopEverything, out var oShotLightOffC) && !oShotLightOffC)
        {
            // Stops every source gathered in OnEnable, music included, on each frame of this last
            // stretch where its second flag is not set.
            foreach (var src in allAudioSources)
                src.Stop();
        }
    }
}
