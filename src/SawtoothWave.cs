/*
 * Produces a rising sawtooth that climbs by a fixed step per frame from -Gain to Gain and wraps
 * back, one ramp per period.
 */
using System;
using UnityEngine;

public class SawtoothWave : Instrument {
  private double increment;
  private double phase;
  private int samplesPerPeriod;
  private float sampleStep;
  private float tempSample;
  private int totalSamplesWritten;

  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
    sampling_frequency = AudioSettings.outputSampleRate;

    Frequency = f;
    Gain = g;
    // With a 48000 Hz output and a Frequency of 480, a period is 100 samples and each step is
    // 2·Gain/100.
    samplesPerPeriod = Convert.ToInt32(sampling_frequency / Frequency);
    sampleStep = (Gain * 2) / samplesPerPeriod;
  }
  void OnAudioFilterRead(float[] data, int channels) {
    if (IsActive) {
      for (int i = 0; i < data.Length; i++) {
        tempSample += sampleStep;
        data[i] = tempSample;

        if (channels == 2) {
          data[i + 1] = data[i];
          i++;
        }

        if (tempSample >= Gain) {
          tempSample = -Gain;
        }
      }
    }
  }
}
