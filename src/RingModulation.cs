/*
 * Produces a ring-modulated tone by multiplying a carrier sine at Frequency with a modulator sine
 * at the Extras' ModulatorFrequency, adding the result into the buffer while IsActive.
 */
using System;
using UnityEngine;

public class RingModulation : Instrument {
  private double increment;
  private double phase;
  private float modFreq;
  private double[] myInc;
  private double[] myPhase;

  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
    sampling_frequency = AudioSettings.outputSampleRate;

    Frequency = f;
    Gain = g;
    modFreq = e["ModulatorFrequency"].AsFloat;
    myInc = new double[2];
    myPhase = new double[2];

    myInc[0] = Frequency * 2 * Math.PI / sampling_frequency;
    myPhase[0] = 0;

    myInc[1] = modFreq * 2 * Math.PI / sampling_frequency;
    myPhase[1] = 0;
  }
  void OnAudioFilterRead(float[] data, int channels) {
    if (IsActive) {
      for (int i = 0; i < data.Length; i += channels) {
        myPhase[0] += myInc[0];
        myPhase[1] += myInc[1];
        // The product holds energy at the sum and difference frequencies: 440 Hz against 100 Hz
        // gives 340 Hz and 540 Hz, peaking at Gain/2.
        data[i] += (float)(Gain / 2 * Math.Sin(myPhase[0]) * Math.Sin(myPhase[1]));

        if (channels == 2) data[i + 1] = data[i];

        if (myPhase[0] > (Math.PI * 2)) myPhase[0] -= Math.PI * 2;
        if (myPhase[1] > (Math.PI * 2)) myPhase[1] -= Math.PI * 2;
      }
    }
  }
}
