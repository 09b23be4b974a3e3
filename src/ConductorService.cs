using System;
using UnityEngine;

/// <summary>
/// Notifies subscribers once every secondIncrement seconds of wall-clock time.
/// </summary>
class ConductorService : PeriodicService {
  private bool trigReady = false;
  private int secondIncrement = 0;
  private int firedSecond = -1;

  void Awake() {
    this.ServiceName = "Conductor";
  }

  protected override void Initialize(SimpleJSON.JSONNode serviceData) {
    if (serviceData["secondIncrement"] != null) {
      this.secondIncrement = serviceData["secondIncrement"].AsInt;
    }
  }

  public override void Enable() {
    this.enabled = true;
  }

  public override void Disable() {
    this.enabled = false;
  }

  public override void Refresh() {}

  void FixedUpdate() {
    if (this.secondIncrement != 0) {
      // FixedUpdate runs many times per second, so the matching second would fire repeatedly;
      // trigReady limits it to one notification per cycle.
      if (DateTime.Now.Second % this.secondIncrement == 0) {
        NotifyWrapper();
      }
      // Re-arms only on the following second, e.g. with increment 5 the trigger fires at :00 and
      // re-arms at :01; with increment 1 every second follows a firing one, so it re-arms once the
      // second it fired in has passed.
      if (DateTime.Now.Second % this.secondIncrement == 1 % this.secondIncrement && DateTime.Now.Second != this.firedSecond) {
        trigReady = true;
      }
    }
  }

  private void NotifyWrapper() {
    if (trigReady) {
      trigReady = false;
      firedSecond = DateTime.Now.Second;
      Debug.Log("NotifyWrapper");
      SimpleJSON.JSONArray serviceDataArray = new SimpleJSON.JSONArray();
      serviceDataArray.Add(new SimpleJSON.JSONData("FIRE!"));
      ServiceData serviceData = new ServiceData(serviceDataArray);

      this.Notify(serviceData);
    }
  }

}
