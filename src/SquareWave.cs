/*
 * Writes a square wave of peak Gain by taking the sign of a sine at Frequency, so each period is
 * half +Gain and half -Gain.
 */
using System;
using UnityEngine;

public class SquareWave : Instrument {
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
        // Math.Sign gives 0 when the sine is exactly 0.
        data[i] = Gain * Math.Sign(Math.Sin(phase));

        if (channels == 2) data[i + 1] = data[i];

        if (phase > (Math.PI * 2)) phase -= Math.PI * 2;
      }
    }
  }
}
