/*
 * Module that nudges the volume of its target modules when its service sends data. For each
 * target, Receive maps each params key to an index in the service data and passes that value to
 * RawVolumeMorph. RawVolumeMorph turns the value into a step of a tenth and tweens the module's
 * volume there. With shouldReflect set, the raw data is also relayed under "gyro".
 */
using DG.Tweening;
using UnityEngine;

public class SimpleVolumeControl : ServiceModule {
  protected float FadeTime;
  protected bool shouldReflect;

  protected override void SetTargetService() {
    this.targetService = this.GetQList().ServiceManager.GetService(this.serviceName);
  }

  protected override void Initialize(SimpleJSON.JSONNode module) {
    base.Initialize(module);
    this.FadeTime = this.parameters["time"].AsFloat;
    this.shouldReflect = this.parameters["shouldReflect"].AsBool;
  }

  public override void Receive(ServiceData serviceData) {
    foreach (ModuleData md in this.svc_targets) {
      foreach (string key in DataUtilities.GetAttributeKeys(md.parameters, "params")) {
        // Parameter values carry a one-character prefix before the index, which Substring(1)
        // drops.
        int idx = int.Parse(md.parameters["params"][key].Value.Substring(1));

        SimpleJSON.JSONNode newData = serviceData.Data[idx];
        this.RawVolumeMorph(md.module, key, newData);
      }
    }
    if (this.shouldReflect) {
      PlayerNetworkEntity pne = GameObject.Find("PlayerEntity").GetComponent<PlayerNetworkEntity>();
      pne.CmdDatastoreRelayTransaction("gyro", serviceData.Data.ToString());
    }
  }

  protected void RawVolumeMorph(Module m, string key, SimpleJSON.JSONNode newData) {
    float currVolume = 0f;
    switch (m.GetType().ToString()) {
    case "NoteSequence":
      currVolume = (m as NoteSequence).Volume;
      break;
    case "AudioPlay":
    case "RandomAudio":
      currVolume = (m as AudioPlay).Volume;
      break;
    default:
      break;
    }
    // The value is rounded up before scaling, so 0.3 becomes a step of 0.1 and -1.7 a step of
    // -0.1.
    float volumeIncr = Mathf.Ceil((float)DataUtilities.Parse(key, newData)) * 0.1f;

    // A step that would leave the 0 to 1 range is dropped, not clamped.
    if (currVolume + volumeIncr > 1 || currVolume + volumeIncr < 0) {
      return;
    }

    if (m.GetType().ToString() == "AudioPlay") {
      this.currentTween = DOTween.To(() => m.GetGameObject().GetComponent<AudioPlay>().Volume, x => m.GetGameObject().GetComponent<AudioPlay>().Volume = x, currVolume + volumeIncr, Time);
    } else if (m.GetType().ToString() == "RandomAudio") {
      this.currentTween = DOTween.To(() => m.GetGameObject().GetComponent<RandomAudio>().Volume, x => m.GetGameObject().GetComponent<RandomAudio>().Volume = x, currVolume + volumeIncr, Time);
    }

  }

}
