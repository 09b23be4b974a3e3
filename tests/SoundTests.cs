/*
 * Plays note sequences through the engine, which writes its audio to the WAV file named in an
 * environment variable, then reads back the left channel and measures single frequencies with a
 * one-bin Fourier sum. Sequence builds the module JSON, Play loads and runs it for 1.3 s, and
 * Heard cuts out a window of samples for At and Near to measure. The remaining tests read
 * AudioSource volume and playing state frame by frame to check the envelope stages, note onsets,
 * looping, a volume taken from the datastore and the callback syncpoint.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The instruments heard through the speaker stand-in, the envelope, and the modules that change
// sound and motion over time.
public class SoundTests : EngineTest
{
    /// <summary>
    /// Each test gets a new instance, and so its own temp file.
    /// </summary>
    private readonly string wavPath = Path.Combine(TempFolder(), "out.wav");

    public SoundTests()
    {
        // Set before any audio runs, so the speaker output goes to wavPath.
        Environment.SetEnvironmentVariable("STANDIN_AUDIO_OUT", wavPath);
    }

    public new void Dispose()
    {
        // Environment variables are process-wide, so this stops later tests in the run from
        // writing to this file.
        Environment.SetEnvironmentVariable("STANDIN_AUDIO_OUT", null);
        base.Dispose();
    }

    private static string Sequence(string type, float freq, string extras, string notes = null, string more = "")
    {
        // The default note lasts 1.5 s at gain 0.5; the 0.01 s envelope stages with sustain 1 keep
        // it at full level almost from the start; more goes in beside id, for example a loop flag.
        return "{\"type\":\"NoteSequence\",\"id\":\"ns\"" + more + ",\"params\":{\"Volume\":1,\"Envelope\":[0.01,0.01,1,0.01]," +
            "\"Instrument\":{\"Type\":\"" + type + "\",\"Extras\":" + extras + "},\"Notes\":" +
            (notes ?? "[{\"Onset\":0,\"Duration\":1.5,\"Frequency\":" + freq + ",\"Gain\":0.5}]") + "}}";
    }

    /// <summary>The left channel of the WAV the speaker stand-in wrote, from..to seconds.</summary>
    private float[] Heard(float from, float to)
    {
        Engine.Reset();
        byte[] b = File.ReadAllBytes(wavPath);
        // Frames follow the 44-byte header, 4 bytes each with the left sample first; 0.4 to 1.2 s
        // gives frames 19200 to 57600, capped at the number of frames in the file.
        int first = (int)(from * 48000), last = Math.Min((int)(to * 48000), (b.Length - 44) / 4);
        return Enumerable.Range(first, last - first).Select(i => BitConverter.ToInt16(b, 44 + i * 4) / 32767f).ToArray();
    }

    /// <summary>The strongest amplitude within a share of a frequency: the sawtooth's period is
    /// a whole number of samples, so its pitch is near, not at, the note's.</summary>
    private static double Near(float[] x, double freq, double share = 0.01)
    {
        double best = 0;
        // For 400 Hz this probes 396 to 404 Hz in 0.25 Hz steps, about 33 frequencies.
        for (double f = freq * (1 - share); f <= freq * (1 + share); f += 0.25) best = Math.Max(best, At(x, f));
        return best;
    }

    /// <summary>The amplitude of one frequency in the samples (a single-bin Fourier sum).</summary>
    private static double At(float[] x, double freq)
    {
        double re = 0, im = 0;
        for (int i = 0; i < x.Length; i++)
        {
            double a = 2 * Math.PI * freq * i / 48000;
            re += x[i] * Math.Cos(a);
            im += x[i] * Math.Sin(a);
        }
        // Twice the magnitude divided by the sample count gives a sine's amplitude: a 440 Hz note
        // at gain 0.5 reads about 0.5.
        return 2 * Math.Sqrt(re * re + im * im) / x.Length;
    }

    /// <summary>
    /// The default window of 0.4 to 1.2 s skips the note's start and its end at 1.5 s, so the level
    /// is steady throughout.
    /// </summary>
    private float[] Play(string type, float freq, string extras, float from = 0.4f, float to = 1.2f)
    {
        QList q = LoadSyncpoints(Sequence(type, freq, extras));
        q.Execute(0);
        Run(1.3f);
        return Heard(from, to);
    }

    [Fact]
    public void EachInstrumentSoundsAtItsNotesFrequency()
    {
        float[] sine = Play("SineWave", 440, "{}");
        Assert.InRange(At(sine, 440), 0.45, 0.55);
        Assert.True(At(sine, 660) < 0.01);

        float[] square = Play("SquareWave", 300, "{}");
        // A square wave's third harmonic is a third of its fundamental, about 0.33, and it has no
        // even harmonics.
        Assert.InRange(At(square, 900) / At(square, 300), 0.28, 0.38);
        Assert.True(At(square, 600) < 0.02);

        float[] saw = Play("SawtoothWave", 400, "{}");
        // A sawtooth's second harmonic is half its fundamental; Near allows for the slightly
        // shifted pitch.
        Assert.InRange(Near(saw, 800) / Near(saw, 400), 0.4, 0.6);

        float[] additive = Play("AdditiveSynthesis", 200, "{\"Harmonics\":[2,3],\"Amplitudes\":[0.5,0.25]}");
        // Harmonics 2 and 3 with amplitudes 0.5 and 0.25 put 400 Hz at half and 600 Hz at a
        // quarter of the 200 Hz level.
        Assert.InRange(At(additive, 400) / At(additive, 200), 0.45, 0.55);
        Assert.InRange(At(additive, 600) / At(additive, 200), 0.2, 0.3);

        float[] ring = Play("RingModulation", 500, "{\"ModulatorFrequency\":100}");
        // Multiplying 500 Hz by 100 Hz gives 400 and 600 Hz and leaves nothing at 500.
        Assert.True(At(ring, 400) > 0.1 && At(ring, 600) > 0.1);
        Assert.True(At(ring, 500) < 0.01);

        float[] noise = Play("WhiteNoise", 440, "{}");
        Assert.InRange(noise.Average(), 0.2, 0.3);
        Assert.True(At(noise, 440) < 0.05);
    }

    [Fact]
    public void FMShowsSidebandsAtTheModulatorsFrequency()
    {
        float[] fm = Play("FMSynthesis", 500, "{\"ModulatorFrequency\":100,\"ModulatorDepth\":100}");
        Assert.True(At(fm, 500) > 0.05);
        // The sidebands sit at 500 ± 100 Hz; 450 and 550 Hz fall between them and must stay quiet.
        Assert.True(At(fm, 400) > 0.03 && At(fm, 600) > 0.03);
        Assert.True(At(fm, 550) < 0.01 && At(fm, 450) < 0.01);

        // The depth sweep starts from 0: no wide-band burst at the onset.
        float[] onset = Play("FMSynthesis", 500, "{\"ModulatorFrequency\":100,\"ModulatorDepth\":200}", 0f, 0.15f);
        // Within the first 0.15 s no energy may spread to these far frequencies.
        Assert.True(new[] { 2000, 5000, 10000, 15000 }.All(f => At(onset, f) < 0.005));
    }

    [Fact]
    public void EnvelopeRisesDecaysHoldsAndReleases()
    {
        QList q = LoadSyncpoints("{\"type\":\"NoteSequence\",\"params\":{\"Volume\":0.8,\"Envelope\":[0.2,0.2,0.5,0.2]," +
            "\"Instrument\":{\"Type\":\"SineWave\"},\"Notes\":[{\"Onset\":0,\"Duration\":1,\"Frequency\":440,\"Gain\":1}]}}");
        NoteSequence ns = (NoteSequence)q.syncpoints[0].modules[0];
        AudioSource src = ns.noteEvents[0].note.GetComponent<AudioSource>();
        q.Execute(0);
        Run(0.05f);
        Assert.True(src.isPlaying);
        // After the first 0.05 s, sixty frames of 0.01 s sample the volume from about 0.06 s to
        // 0.65 s.
        float[] volumes = new float[60];
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame(0.01f);
            volumes[i] = src.volume;
        }
        // Attack to the volume 0.8 in 0.2 s, then decay to the sustain level 0.5 of it in 0.2 s.
        Assert.Contains(volumes.Take(25), v => Math.Abs(v - 0.8f) < 0.01f);
        // The volume rises through the attack; index 14, about 0.2 s, is where the peak of 0.8 is
        // reached.
        Assert.True(volumes[0] < 0.4f && volumes[0] < volumes[5] && volumes[5] < volumes[10] && volumes[10] < volumes[14]);
        // Index 32, about 0.38 s, falls partway through the decay from 0.8 to 0.4.
        Assert.InRange(volumes[32], 0.41f, 0.7f);
        // From index 45, about 0.51 s, the volume holds at 0.5 × 0.8 = 0.4.
        Assert.All(volumes.Skip(45), v => Assert.Equal(0.4f, v, 3));
        // 0.65 + 0.3 = 0.95 s: by now the release has pulled the volume below the sustain level.
        Run(0.3f);
        Assert.InRange(src.volume, 0.01f, 0.35f);
        // At 1.1 s the release is over: the note is silent, stopped and marked done.
        Run(0.15f);
        Assert.Equal(0f, src.volume, 3);
        Assert.False(src.isPlaying);
        Assert.True(ns.noteEvents[0].note.GetComponent<Envelope>().IsDone);
    }

    [Fact]
    public void NoteSequencePlaysNotesAtTheirOnsetsLoopsRunsItsCallbackAndReadsItsVolumeFromTheDatastore()
    {
        // The first sequence plays notes at 0 s and 0.5 s, each 0.3 s long, and loops. The second
        // names side as its callback, and the third syncpoint stores ran under side.
        QList q = LoadSyncpoints(Sequence("SineWave", 0, "{}",
            "[{\"Onset\":0,\"Duration\":0.3,\"Frequency\":300,\"Gain\":1},{\"Onset\":0.5,\"Duration\":0.3,\"Frequency\":600,\"Gain\":1}]",
            ",\"loop\":true").Replace("\"Volume\":1", "\"Volume\":\"DS::vol|0.5\""),
            Sequence("SineWave", 200, "{}").Replace("\"Volume\":1", "\"Volume\":1,\"Callback\":\"side\""),
            "{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"side\",\"datastoreValue\":\"ran\"}}");
        // Gives the third syncpoint the label that the callback names.
        q.syncpoints[2].label = "side";
        // Put before execution, because the first sequence takes its volume from this entry.
        q.ServiceManager.Datastore.Put("vol", "1.6");
        NoteSequence ns = (NoteSequence)q.syncpoints[0].modules[0];
        q.Execute(0);
        Run(0.1f);
        AudioSource first = ns.noteEvents[0].note.GetComponent<AudioSource>(), second = ns.noteEvents[1].note.GetComponent<AudioSource>();
        Assert.True(first.isPlaying);
        Assert.False(second.isPlaying);
        Assert.Equal(0.8f, ns.noteEvents[0].note.Volume, 3);
        // At 0.6 s the second note has started, and the first, which ended at 0.3 s, is silent.
        Run(0.5f);
        Assert.True(second.isPlaying);
        Assert.False(first.isPlaying);

        // The loop period runs to the end of the last note, 0.8 s.
        Run(0.05f);
        // At 0.65 s the loop has not yet wrapped; by 0.85 s, past 0.8 s, the first note plays
        // again.
        Assert.False(first.isPlaying);
        Run(0.2f);
        Assert.True(first.isPlaying);

        // The callback syncpoint runs as the sequence starts, and the sequence's own note sounds.
        q.Execute(1);
        Run(0.1f);
        // The callback ran syncpoint 2, which makes it the last executed.
        Assert.Equal(2, q.lastExecutedSyncpoint);
        Assert.Equal("ran", (string)q.ServiceManager.Datastore.Get("side"));
        Assert.True(((NoteSequence)q.syncpoints[1].modules[0]).noteEvents[0].note.GetComponent<AudioSource>().isPlaying);
    }
}
