/*
 * Generates an additive tone: a fundamental at Frequency plus partials at the multiples in the
 * Extras' Harmonics list, each weighted by its Amplitudes entry, summed into Unity's audio buffer
 * while IsActive.
 */
using System;
using UnityEngine;

public class AdditiveSynthesis : Instrument {
  private double[] myInc;
  private double[] myPhase;
  private float[] myGains;

  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
    sampling_frequency = AudioSettings.outputSampleRate;

    Frequency = f;
    Gain = g;

    myInc = new double[e["Harmonics"].Count + 1];
    myPhase = new double[e["Harmonics"].Count + 1];
    myGains = new float[e["Amplitudes"].Count + 1];

    myInc[0] = Frequency * 2 * Math.PI / sampling_frequency;
    myPhase[0] = 0;
    myGains[0] = 1;

    for (int i = 1; i < myInc.Length; i++) {
      myInc[i] = Frequency * e["Harmonics"][i - 1].AsFloat * 2 * Math.PI / sampling_frequency;
      myPhase[i] = 0;
      myGains[i] = e["Amplitudes"][i - 1].AsFloat;
    }
  }
  void OnAudioFilterRead(float[] data, int channels) {
    if (IsActive) {
      for (int j = 0; j < myInc.Length; j++) {
        for (int i = 0; i < data.Length; i += channels) {
          myPhase[j] += myInc[j];
          // Each partial is scaled by Gain over the partial count, so with two harmonics the
          // fundamental and both partials each get Gain/3 times their own weight.
          data[i] += (float)(Gain / myGains.Length * myGains[j] * Math.Sin(myPhase[j]));

          if (channels == 2) data[i + 1] = data[i];

          if (myPhase[j] > (Math.PI * 2)) myPhase[j] -= Math.PI * 2;
        }
      }
    }
  }
}
