/*
 * Plays a sound clip fetched from the web inside a module, through a high-pass and a low-pass
 * filter on the same GameObject. Initialize gathers the AudioSource and filters, starts loading
 * the first web asset as a coroutine, and sets filter and volume values from the parameters.
 * Execute then plays the clip once it has loaded, and SetInvisible stops it. Volume either comes
 * straight from the parameters or, when it names a datastore value, is parsed again on every
 * Execute.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioPlay : Module {
  protected AudioSource asrc;
  public AudioSource ASrc {
    get { return this.asrc; }
  }

  private float volume;
  public float Volume {
    get { return this.volume; }
    set { this.volume = value; this.asrc.volume = this.volume; }
  }

  private AudioHighPassFilter hpf;
  public float HPFCutoff {
    get { return this.hpf.cutoffFrequency; }
    set { this.hpf.cutoffFrequency = value; }
  }
  public float HPFResonance {
    get { return this.hpf.highpassResonanceQ; }
    set { this.hpf.highpassResonanceQ = value; }
  }

  private AudioLowPassFilter lpf;
  public float LPFCutoff {
    get { return this.lpf.cutoffFrequency; }
    set { this.lpf.cutoffFrequency = value; }
  }
  public float LPFResonance {
    get { return this.lpf.lowpassResonanceQ; }
    set { this.lpf.lowpassResonanceQ = value; }
  }
  protected virtual int AudioIndex { get; set; }

  protected override void Initialize(SimpleJSON.JSONNode module) {
    this.asrc = this.gameObject.GetComponent<AudioSource>();
    this.hpf = this.gameObject.GetComponent<AudioHighPassFilter>();
    this.lpf = this.gameObject.GetComponent<AudioLowPassFilter>();

    this.webAssets = new List<WebAsset>();
    if (module["webAssets"].AsArray.Count > 0) {
      foreach (SimpleJSON.JSONNode a in module["webAssets"].AsArray) {
        this.webAssets.Add(new WebAudioAsset(a));
      }
      // Only the first asset is loaded here, and SetClip reads AudioIndex, so AudioIndex must be
      // set before the coroutine starts.
      this.AudioIndex = 0;
      this.StartCoroutine(SetClip());
    }

    if (this.parameters["HiPass"] != null) {
      this.hpf.cutoffFrequency = this.parameters["HiPass"]["CutoffFrequency"].AsFloat;
      this.hpf.highpassResonanceQ = this.parameters["HiPass"]["Resonance"].AsFloat;
    } else {
      // Without HiPass settings the cutoff sits at 20 Hz, so the filter passes nearly the whole
      // audible range.
      this.hpf.cutoffFrequency = 20f;
      this.hpf.highpassResonanceQ = 1f;
    }

    if (this.parameters["LoPass"] != null) {
      this.lpf.cutoffFrequency = this.parameters["LoPass"]["CutoffFrequency"].AsFloat;
      this.lpf.lowpassResonanceQ = this.parameters["LoPass"]["Resonance"].AsFloat;
    } else {
      // Likewise, 22000 Hz for the low-pass leaves the audible band open.
      this.lpf.cutoffFrequency = 22000f;
      this.lpf.lowpassResonanceQ = 1f;
    }

    this.needsDBValue = DataUtilities.CheckForDatastoreValue(parameters["Volume"]);
    if (!needsDBValue) {
      this.Volume = this.parameters["Volume"].AsFloat;
      this.asrc.volume = this.volume;
    }
    this.asrc.loop = this.Loop;

  }

  public override IEnumerator Execute() {
    SetVisible();
    if (needsDBValue) {
      this.asrc.volume = (float)DataUtilities.Parse("Volume", this.parameters["Volume"]);
    }
    // Playback starts only when the source is idle and the clip has finished loading; until
    // SetClip assigns a clip, it is null and Execute plays nothing.
    if (!this.gameObject.GetComponent<AudioSource>().isPlaying &&
        this.gameObject.GetComponent<AudioSource>().clip != null &&
        this.gameObject.GetComponent<AudioSource>().clip.loadState == AudioDataLoadState.Loaded) {
      asrc.Play();
    }
    yield return null;
  }

  public override void SetInvisible() {
    this.asrc.Stop();
  }

  public override SimpleJSON.JSONClass SerializeParams() {
    SimpleJSON.JSONClass payload = new SimpleJSON.JSONClass();

    payload.Add("Volume", new SimpleJSON.JSONData(this.Volume));

    return payload;
  }

  protected virtual IEnumerator SetClip() {
    // Waits on the asset's request; on error the clip stays unset and Execute keeps skipping
    // playback.
    yield return webAssets[AudioIndex].www;

    if (webAssets[AudioIndex].www.error != null) {
      Debug.Log("ERROR Setting Clip in AudioPlay: " + webAssets[AudioIndex].www.error + " (" + webAssets[AudioIndex].www.url + ")");
    } else {
      this.asrc.clip = (AudioClip)this.WebAssets[AudioIndex].GetAsset();
    }
  }
}
