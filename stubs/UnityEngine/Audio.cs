// Stand-in for the Unity engine: audio, animation and particles as recorded state (nothing plays).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        // Seconds; settable here so the start program can give clips a length.
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;
        public bool isReadyToPlay => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    public partial class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float panLevel { get; set; } = 1f;
        public float pan { get; set; }
        public float time { get { return playing ? Time.time - startedAt : 0f; } set { startedAt = Time.time - value; } }

        // Stand-in records: how often Play/PlayOneShot were called, and the one-shot clips.
        public int PlayCount { get; private set; }
        public readonly List<AudioClip> OneShots = new List<AudioClip>();

        // Playing until stopped, or until a non-looping clip's length has passed in game time.
        public bool isPlaying
        {
            get
            {
                if (!playing) return false;
                if (loop || clip == null || clip.length <= 0f) return playing;
                if (Time.time - startedAt < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f)) return true;
                playing = false;
                return false;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            startedAt = Time.time;
            PlayCount++;
        }

        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); startedAt = Time.time + delay; }
        public void PlayScheduled(double time) { Play(); }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) OneShots.Add(clip); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null && !playing) Play();
        }

        internal override void EngineDisable() { playing = false; }
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public partial class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public partial class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
        string playingName;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public bool isPlaying => playingName != null;
        public int GetClipCount() { return clips.Count; }

        // Stand-in record: names played, in order.
        public readonly List<string> Played = new List<string>();

        public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
        public void RemoveClip(string clipName) { clips.Remove(clipName); }

        public bool Play() { return Play(clip != null ? clip.name : "", PlayMode.StopSameLayer); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

        public bool Play(string animation, PlayMode mode)
        {
            playingName = animation ?? "";
            Played.Add(playingName);
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation); }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { }
        public void Stop() { playingName = null; }
        public void Stop(string name) { if (playingName == name) playingName = null; }
        public bool IsPlaying(string name) { return playingName == name; }
        public void Rewind() { }
        public void Rewind(string name) { }
        public void Sample() { }

        internal override void EngineEnable()
        {
            if (playAutomatically && clip != null && playingName == null) Play();
        }
    }

    public partial class ParticleSystem : Component
    {
        bool playing;

        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public bool isPaused { get; private set; }
        public bool loop { get; set; } = true;
        public bool playOnAwake { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public bool enableEmission { get; set; } = true;
        public float startSpeed { get; set; } = 5f;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        public float duration { get; set; } = 5f;
        public float time { get; set; }
        public int particleCount { get; private set; }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { playing = true; isPaused = false; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { playing = false; }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { isPaused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { particleCount = 0; }
        public void Emit(int count) { particleCount += count; }
        public bool IsAlive() { return playing; }
        public bool IsAlive(bool withChildren) { return playing; }
        public void Simulate(float t, bool withChildren = true, bool restart = true) { }

        internal override void EngineAwake() { if (playOnAwake) playing = true; }
    }
}
