// Stand-in for the engine's audio (AudioSource, the high- and low-pass filters, AudioClip,
// AudioSettings). What a source is asked to play is written on the log.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public class AudioClip : Object
    {
        public AudioDataLoadState loadState { get; internal set; }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate
        {
            get { return 48000; }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("[audio] " + name + " plays " + (clip == null ? "its generator" : clip.name) + " at volume " + volume);
        }

        public void Stop()
        {
            if (isPlaying) Debug.Log("[audio] " + name + " stops");
            isPlaying = false;
        }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float highpassResonanceQ { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
        public float lowpassResonanceQ { get; set; } = 1f;
    }
}
