/*
 * Module that plays a timed list of notes, each a NotePrefab child with its own Note. Initialize
 * builds one NoteEvent per entry in Notes, with its onset and duration, and all notes share the
 * Instrument and Envelope settings. Execute sets the volume if it comes from the datastore, fires
 * an optional callback syncpoint, and schedules every note after its onset. When looping, it
 * starts itself again after the last note ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NoteSequence : Module {

  private string callback;
  public string Callback {
    get { return this.callback; }
    set { this.callback = value; }
  }

  private SimpleJSON.JSONNode instrument;
  public SimpleJSON.JSONNode Instrument {
    get { return this.instrument; }
    set { this.instrument = value; }
  }

  private SimpleJSON.JSONArray envelope;
  public SimpleJSON.JSONArray Envelope {
    get { return this.envelope; }
    set { this.envelope = value; }
  }

  private float volume;
  public float Volume {
    get { return this.volume; }
    set { this.volume = value;
      // Setting Volume passes the value to every note, so noteEvents must exist before the setter
      // runs.
      foreach (NoteEvent ne in noteEvents) {
        ne.note.Volume = this.volume;
      }
    }
  }

  public List<NoteEvent> noteEvents;
  public struct NoteEvent {
    public Note note;
    public float onset, duration;
    public NoteEvent(Note n, float o, float d) {
      this.note = n; this.onset = o; this.duration = d;
    }
  }

  protected override void Initialize(SimpleJSON.JSONNode module) {
    this.noteEvents = new List<NoteEvent>();

    this.Instrument = this.parameters["Instrument"];
    this.Envelope = this.parameters["Envelope"].AsArray;
    this.Callback = this.parameters["Callback"].Value;
    GameObject goN;
    Note m_Note;
    foreach (SimpleJSON.JSONNode note in this.parameters["Notes"].AsArray) {
      GameObject NotePrefab = Resources.Load("Prefabs/NotePrefab") as GameObject;
      goN = (GameObject)GameObject.Instantiate(NotePrefab);
      goN.transform.parent = this.gameObject.transform;
      m_Note = goN.GetComponent<Note>();
      // Volume is still 0 here; the real value is applied afterwards, through the setter or in
      // Execute.
      m_Note.Initialize(this.Instrument, this.Envelope, this.Volume, note);
      this.noteEvents.Add(new NoteEvent(m_Note, note["Onset"].AsFloat, note["Duration"].AsFloat));
    }
    this.needsDBValue = DataUtilities.CheckForDatastoreValue(this.parameters["Volume"]);
    if (!this.needsDBValue) {
      this.Volume = this.parameters["Volume"].AsFloat;
    }
  }

  public override IEnumerator Execute() {
    if (needsDBValue) {
      foreach (NoteEvent ne in this.noteEvents) {
        // A datastore volume is parsed afresh on each pass and written through each Note's own
        // setter.
        ne.note.Volume = (float)DataUtilities.Parse("Volume", this.parameters["Volume"]);
      }
    }

    // The callback runs at the start of each pass, before any note plays.
    if (this.Callback != string.Empty && this.Callback != null) {
      int index = this.GetQList().GetSyncpointIndexByLabel(this.Callback);

      if (index > -1) {
        this.GetQList().Execute(index);
      } else {
        Debug.Log(string.Format("No syncpoint with label {0}", this.Callback));
      }

    }

    // A loop period ends where the last note ends, the largest onset plus duration; notes of 1 s at
    // 0 s and of 2 s at 1 s restart the sequence after 3 s.
    float sequenceEnd = 0f;
    foreach (NoteEvent ne in this.noteEvents) {
      this.StartCoroutine(this.PlayNote(ne));
      sequenceEnd = System.Math.Max(sequenceEnd, ne.onset + ne.duration);
    }
    // Each looped pass runs as a new coroutine, so the notes of the previous pass keep their own
    // schedules.
    if (Loop) {
      yield return new WaitForSeconds(sequenceEnd);
      this.StartCoroutine(this.Execute());
    }
    yield return null;
  }

  private IEnumerator PlayNote(NoteEvent ne) {
    // Onset is measured in seconds from the start of the pass.
    yield return new WaitForSeconds(ne.onset);
    this.StartCoroutine(ne.note.Execute());
  }

  public override SimpleJSON.JSONClass SerializeParams() {
    return new SimpleJSON.JSONClass();
  }

}
