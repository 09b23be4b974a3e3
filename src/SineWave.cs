/*
 * Writes a pure sine at Frequency with peak Gain into the buffer while IsActive, copying the left
 * sample to the right for stereo.
 */
using System;
using UnityEngine;

public class SineWave : Instrument {
  private double increment;
  private double phase;

  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
    sampling_frequency = AudioSettings.outputSampleRate;

    Frequency = f;
    Gain = g;
  }
  void OnAudioFilterRead(float[] data, int channels) {
    if (IsActive) {
      increment = Frequency * 2 * Math.PI / sampling_frequency;
      for (int i = 0; i < data.Length; i += channels) {
        phase += increment;
        data[i] = (float)(Gain * Math.Sin(phase));

        if (channels == 2) data[i + 1] = data[i];

        // Wrapping the phase by 2π keeps it small, so long notes keep their precision.
        if (phase > (Math.PI * 2)) phase -= Math.PI * 2;
      }
    }
  }
}
