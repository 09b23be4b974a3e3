/*
 * Module that, when its service notifies it, runs the syncpoints named in its targets list.
 * Initialize reads the service name, looks the service up through the QList's service manager,
 * then collects each target id. Receive executes each label's syncpoint in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeferredExecution : ServiceModule {
  protected List<string> deferredTargets;

  protected override void SetTargetService() {
    this.targetService = this.GetQList().ServiceManager.GetService(this.serviceName);
  }

  protected override void Initialize(SimpleJSON.JSONNode module) {
    base.Initialize(module);

    this.serviceName = this.parameters["serviceName"].Value;

    this.deferredTargets = new List<string>();
    this.SetTargetService();
    this.ParseCallbacks(this.parameters["targets"].AsArray);
  }

  protected override void ParseCallbacks(SimpleJSON.JSONArray targets) {
    if (this.deferredTargets != null) {
      foreach (SimpleJSON.JSONNode target in targets) {
        this.deferredTargets.Add(target["id"]);
      }
    }
  }

  public override void Receive(ServiceData serviceData) {
    foreach (string deferredTarget in this.deferredTargets) {
      int index = this.GetQList().GetSyncpointIndexByLabel(deferredTarget);

      // A missing label only logs, so the remaining targets still run.
      if (index > -1) {
        this.GetQList().Execute(index);
      } else {
        Debug.Log(string.Format("No syncpoint with label {0}", deferredTarget));
      }
    }
  }

}
