/*
 * Base for the oscillator instruments a Note drives: it holds the frequency, the gain and the
 * IsActive flag that the subclasses' audio callbacks check before writing samples; Execute only
 * sets that flag.
 */
using System.Collections;
using UnityEngine;

public class Instrument : MonoBehaviour {
  private float gain;
  private float frequency;
  public float Frequency {
    get { return this.frequency; }
    set { this.frequency = value; }
  }
  public float Gain {
    get { return this.gain; }
    set { this.gain = value; }
  }
  protected double sampling_frequency;
  public bool IsActive;
  public virtual IEnumerator Execute() {
    IsActive = true;
    yield return null;
  }
  public virtual void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;
  }
}
