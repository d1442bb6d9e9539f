// Stand-in for Unity's audio (AudioSource, AudioClip, filters, AudioMixer, Microphone): plain holders; a source plays for its clip's length on the game clock and keeps the clip it last played and how many times it played, no sound comes out.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioReverbPreset { Off, Generic, PaddedCell, Room, Bathroom, Livingroom, Stoneroom, Auditorium, Concerthall, Cave, Arena, Hangar, CarpetedHallway, Hallway, StoneCorridor, Alley, Forest, City, Mountains, Quarry, Plain, ParkingLot, SewerPipe, Underwater, Drugged, Dizzy, Psychotic, User }

    public class AudioClip : Object
    {
        public float length = 1f;
        public int frequency = 44100;
        public AudioClip() { name = "AudioClip"; }
        public int samples => (int)(length * frequency);
        /// <summary>
        /// Always gives silence, since the buffer is zeroed whatever the clip is; Unity copies the
        /// clip's real samples.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) { System.Array.Clear(data, 0, data.Length); return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public bool loop, playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public AudioClip lastPlayed;
        public int playCount;
        bool playing;
        float startedAt, offset, oneShotsUntil = float.NegativeInfinity;

        void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }
        float Elapsed => Time.time - startedAt;
        bool MainPlaying => playing && clip != null && (loop || Elapsed < clip.length);
        public bool isPlaying => MainPlaying || Time.time < oneShotsUntil;
        public float time
        {
            get => !MainPlaying ? offset : loop ? Elapsed % Mathf.Max(clip.length, 1e-6f) : Elapsed;
            set { if (MainPlaying) startedAt = Time.time - value; else offset = value; }
        }
        public void Play() { playing = true; startedAt = Time.time - offset; offset = 0f; Played(clip); }
        public void Stop() { playing = false; offset = 0f; oneShotsUntil = float.NegativeInfinity; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotsUntil = Mathf.Max(oneShotsUntil, Time.time + clip.length); Played(clip); }
        void Played(AudioClip clip) { if (clip != null) { lastPlayed = clip; playCount++; } }
    }

    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000f; }
    public class AudioReverbFilter : Behaviour { public AudioReverbPreset reverbPreset = AudioReverbPreset.User; }

    public static class Microphone
    {
        public static string[] devices => new string[0];
        /// <summary>
        /// Nothing is recorded and the result is always null, whereas Unity returns a clip that the
        /// microphone fills.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) => null;
        public static void End(string deviceName) { }
        public static bool IsRecording(string deviceName) => false;
        public static int GetPosition(string deviceName) => 0;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        /// <summary>
        /// Stores any name and returns true; Unity returns false unless the mixer exposes a
        /// parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            // When nothing matches, a new group named by the search text is added and returned;
            // Unity returns an empty array instead.
            if (!groups.Any(g => g.name.Contains(subPath))) groups.Add(new AudioMixerGroup { name = subPath, audioMixer = this });
            return groups.Where(g => g.name.Contains(subPath)).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }
}
