// Stand-in for the engine's audio (AudioSource, the high- and low-pass filters, AudioClip,
// AudioSettings) and for the speaker: each frame, every playing source has its object's
// components fill that frame's stereo samples through OnAudioFilterRead, as the engine's audio
// thread would; the mix, scaled by each source's volume, is written to the WAV file that the
// setting STANDIN_AUDIO_OUT names. What a source is asked to play is written on the log.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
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
        private static long mixed;
        private static FileStream wav;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            AudioHighPassFilter hp = GetComponent<AudioHighPassFilter>();
            AudioLowPassFilter lp = GetComponent<AudioLowPassFilter>();
            Debug.Log("[audio] " + name + " plays " + (clip == null ? "its generator" : clip.name) + " at volume " + volume
                + (loop ? ", looping" : "")
                + (hp == null ? "" : ", high-pass " + hp.cutoffFrequency + " Hz Q " + hp.highpassResonanceQ)
                + (lp == null ? "" : ", low-pass " + lp.cutoffFrequency + " Hz Q " + lp.lowpassResonanceQ));
        }

        public void Stop()
        {
            if (isPlaying) Debug.Log("[audio] " + name + " stops");
            isPlaying = false;
        }

        internal static void ResetMix()
        {
            mixed = 0;
            if (wav != null) wav.Dispose();
            wav = null;
        }

        /// <summary>The samples due by the engine clock: each playing source's components fill
        /// them, and the sum, scaled by volume, goes to the WAV file.</summary>
        internal static void MixFrame()
        {
            int rate = AudioSettings.outputSampleRate;
            long due = (long)(Time.time * rate);
            int n = (int)Math.Min(due - mixed, rate);
            mixed = due;
            if (n <= 0) return;
            float[] mix = new float[n * 2];
            foreach (AudioSource s in Engine.Live().Select(b => b.GetComponent<AudioSource>()).Where(s => s != null).Distinct().ToArray())
            {
                if (!s.isPlaying || !s.enabled) continue;
                float[] data = new float[n * 2];
                foreach (MonoBehaviour b in s.gameObject.components.OfType<MonoBehaviour>().Where(b => b.enabled).ToArray())
                    Engine.Message(b, "OnAudioFilterRead", data, 2);
                for (int i = 0; i < mix.Length; i++) mix[i] += data[i] * s.volume;
            }
            Write(mix);
        }

        private static void Write(float[] mix)
        {
            string path = Environment.GetEnvironmentVariable("STANDIN_AUDIO_OUT");
            if (string.IsNullOrEmpty(path)) return;
            if (wav == null)
            {
                wav = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                BinaryWriter h = new BinaryWriter(wav);
                h.Write("RIFF".ToCharArray()); h.Write(36); h.Write("WAVEfmt ".ToCharArray());
                h.Write(16); h.Write((short)1); h.Write((short)2); h.Write(AudioSettings.outputSampleRate);
                h.Write(AudioSettings.outputSampleRate * 4); h.Write((short)4); h.Write((short)16);
                h.Write("data".ToCharArray()); h.Write(0);
            }
            BinaryWriter w = new BinaryWriter(wav);
            wav.Seek(0, SeekOrigin.End);
            foreach (float f in mix) w.Write((short)(Math.Max(-1f, Math.Min(1f, f)) * 32767));
            long data = wav.Length - 44;
            wav.Seek(4, SeekOrigin.Begin);
            w.Write((int)(data + 36));
            wav.Seek(40, SeekOrigin.Begin);
            w.Write((int)data);
            w.Flush();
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
