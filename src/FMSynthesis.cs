/*
 * Produces a frequency-modulated tone: a carrier at Frequency whose pitch is swung by a sine
 * modulator at the Extras' ModulatorFrequency. The swing is modDepth times ModulationDepth Hz.
 * modDepth stays 0 until Execute tweens it up and back down, so the note starts and ends as a
 * plain sine.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FMSynthesis : Instrument {
  private double increment;
  private double phase;
  private float modFreq;
  private float modDepth;
  public float ModulationDepth;
  private double[] myInc;
  private double[] myPhase;

  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
    sampling_frequency = AudioSettings.outputSampleRate;

    Frequency = f;
    Gain = g;
    modFreq = e["ModulatorFrequency"].AsFloat;
    modDepth = 0;
    ModulationDepth = e["ModulatorDepth"].AsFloat;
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
        // The carrier increment is recomputed per sample from the modulator's phase; with
        // Frequency 440, ModulationDepth 100 and modDepth 0.5, the carrier ranges from 390 to 490
        // Hz.
        myInc[0] = (Frequency + Math.Sin(myPhase[1]) * (modDepth * ModulationDepth)) * 2 * Math.PI / sampling_frequency;
        myPhase[0] += myInc[0];
        myPhase[1] += myInc[1];
        data[i] += (float)(Gain / 2 * Math.Sin(myPhase[0]));

        if (channels == 2) data[i + 1] = data[i];

        if (myPhase[0] > (Math.PI * 2)) myPhase[0] -= Math.PI * 2;
        if (myPhase[1] > (Math.PI * 2)) myPhase[1] -= Math.PI * 2;
      }
    }
  }

  public override IEnumerator Execute() {
    Sequence mySeq = DOTween.Sequence();
    mySeq.Append(DOTween.To(() => modDepth, (x) => { modDepth = x; }, 0.1f, 0.2f));
    mySeq.Append(DOTween.To(() => modDepth, (x) => { modDepth = x; }, 0.9f, 1.0f));
    mySeq.Append(DOTween.To(() => modDepth, (x) => { modDepth = x; }, 0f, 0.3f));
    mySeq.Play();
    // The 1.6 s wait outlasts the three tween stages, which total 1.5 s.
    yield return new WaitForSeconds(1.6f);
  }
}
