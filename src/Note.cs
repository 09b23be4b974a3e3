/*
 * One playable note that pairs an Instrument with an Envelope on the same GameObject. Initialize
 * adds the instrument component by its type name and sets both up from the note's data. Execute
 * activates the instrument and triggers the envelope, and Update deactivates the instrument once
 * the envelope reports IsDone.
 */
using System.Collections;
using UnityEngine;

public class Note : MonoBehaviour {
  private float volume;
  public float Volume {
    get { return this.volume; }
    set { this.volume = value; this.env.Volume = this.volume; }
  }

  private AudioSource asrc;

  private Instrument inst;
  private Envelope env;

  public void Initialize(SimpleJSON.JSONNode i, SimpleJSON.JSONArray e, float v, SimpleJSON.JSONNode note) {
    // The type name is resolved in Assembly-CSharp, so i["Type"] must name an Instrument subclass
    // there.
    System.Type instrument = System.Type.GetType((string)i["Type"] + ",Assembly-CSharp");
    this.inst = (Instrument)this.gameObject.AddComponent(instrument);
    this.env = this.gameObject.GetComponent<Envelope>();

    this.inst.Initialize(note["Frequency"].AsFloat, note["Gain"].AsFloat, i["Extras"]);
    this.env.Initialize(note["Duration"].AsFloat, e);

    this.asrc = this.gameObject.GetComponent<AudioSource>();

    this.volume = v;
  }

  public IEnumerator Execute() {
    this.env.IsDone = false;
    this.inst.IsActive = true;
    this.StartCoroutine(inst.Execute());
    this.StartCoroutine(this.env.TriggerEnvelope());
    yield return null;
  }

  void Update() {
    if (this.env.IsDone) {
      this.inst.IsActive = false;
    }
  }

  public IEnumerator MorphOut() {
    this.asrc.Stop();
    yield return null;
  }

  public SimpleJSON.JSONClass SerializeParams() {
    return new SimpleJSON.JSONClass();
  }

}
