// Stand-in for the Unity engine: audio, animation and particles as recorded state (nothing plays).
using System;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        // Seconds; settable here so the start program can give clips a length.
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; }
        public bool playOnAwake { get; } = true;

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
        }

        public void PlayDelayed(float delay) { Play(); startedAt = Time.time + delay; }
        public void Stop() { playing = false; }

        internal override void EngineEnable()
        {
            if (playOnAwake && clip != null && !playing) Play();
        }

        internal override void EngineDisable() { playing = false; }
    }

    // No clips here: Play has nothing to play.
    public partial class Animation : Behaviour
    {
        public bool Play() { return true; }
    }

    public partial class ParticleSystem : Component
    {
        public void Play(bool withChildren) { }
        public void Clear() { }
    }
}
