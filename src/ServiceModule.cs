/*
 * Pushes values from a named service into properties of other modules, chosen by JSON parameters.
 * Initialize reads serviceName, resolves the service, then turns each "targets" entry into a
 * ModuleData pairing a module with its own parameter node. For a PeriodicService, SetVisible and
 * SetInvisible add and remove this module on the service, and Receive applies whatever ServiceData
 * it is handed. For a SimpleService, Execute pulls each value once instead. SerializeParams writes
 * serviceName and the targets back out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class ServiceModule : Morph
{
    protected Service targetService;
    protected string serviceName;
    protected List<ModuleData> svc_targets;

    protected override List<Module> GetTargets()
    {
        return svc_targets.Select(moduleData => moduleData.module).ToList();
    }

    protected virtual void SetTargetService()
    {
        targetService = GetQList().ServiceManager.GetService(serviceName);
    }

    protected override void Initialize(SimpleJSON.JSONNode module)
    {
        base.Initialize(module);
        serviceName = parameters["serviceName"].Value;
        // The list must exist before ParseCallbacks fills it; GetTargets and SerializeParams
        // assume it is non-null once Initialize has run.
        svc_targets = new List<ModuleData>();
        // Must come before ParseCallbacks, because each ModuleData reads targetService to decide
        // whether to add a "Time" entry.
        SetTargetService();
        ParseCallbacks(parameters["targets"].AsArray);
    }

    public override void SetVisible()
    {
        // Only a PeriodicService is registered here; for other service types, showing or hiding
        // the module only calls the base class.
        if(targetService is PeriodicService)
        {
            (targetService as PeriodicService).AddModule(this);
        }
        base.SetVisible();
    }

    public override void SetInvisible()
    {
        if (targetService is PeriodicService)
        {
            (targetService as PeriodicService).RemoveModule(this);
        }
        base.SetInvisible();
    }

    public virtual void Receive(ServiceData serviceData)
    {
        foreach (var moduleData in svc_targets)
        {
            // Each key under the target's "params" goes through ServiceUtilities.Parse: "color" is
            // normalized, "Volume" takes element 0 of the data, and any other key gets the whole
            // data node.
            foreach (var key in DataUtilities.GetAttributeKeys(moduleData.parameters, "params"))
            {
                JSONNode newData = ServiceUtilities.Parse(key, moduleData.parameters["params"], serviceData);
                RawMorph(moduleData.module, key, newData);
            }
        }
    }

    protected void RawMorph(Module m, string key, JSONNode newData)
    {
        object baseProp = m.GetBaseProperty(key);
        // The property is found by reflection under the exact key name on the object
        // GetBaseProperty returns; GetProperty returns null when no public property has that name,
        // so SetValue would then throw.
        baseProp.GetType().GetProperty(key).SetValue(baseProp, DataUtilities.Parse(key, newData), null);
    }

    protected virtual void ParseCallbacks(JSONArray modules)
    {
        if (modules != null)
        {
            foreach (JSONNode module in modules)
            {
                Module m = GetQList().GetModuleByID(module["id"]);
                // Ids that resolve to no module are logged and skipped, so svc_targets can hold
                // fewer entries than the JSON array.
                if (m == null)
                {
                    Debug.Log("No module with id " + (string)module);
                    continue;
                }
                svc_targets.Add(new ModuleData(m, module, targetService));
            }
        }
    }

    public override JSONClass SerializeParams()
    {
        JSONClass json = new JSONClass();
        JSONArray module_targets = new JSONArray();
        foreach (var moduleData in svc_targets)
        {
            JSONClass target = new JSONClass();
            // Only "id" and "params" are written, so the "Time" entry that ModuleData adds to the
            // target node is not serialized.
            target.Add("id", new JSONData(moduleData.module.Id));
            target.Add("params", moduleData.parameters["params"]);
            module_targets.Add(target);
        }
        json.Add("serviceName", new JSONData(serviceName));
        json.Add("targets", module_targets);
        return json;
    }

    public override IEnumerator Execute()
    {
        SetVisible();

        if (targetService is SimpleService)
        {
            SimpleService simpleService = targetService as SimpleService;
            foreach (var moduleData in svc_targets)
            {
                foreach (var key in DataUtilities.GetAttributeKeys(moduleData.parameters, "params"))
                {
                    // Each key is read once per Execute; periodic services deliver later values
                    // through Receive instead.
                    JSONNode data = simpleService.GetServiceData(key);
                    object baseProp = moduleData.module.GetBaseProperty(key);
                    baseProp.GetType().GetProperty(key).SetValue(baseProp, DataUtilities.Parse(key, data), null);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// The parameters field holds the same node as the "targets" entry, so the added "Time" also
    /// appears in that node.
    /// </summary>
    protected struct ModuleData
    {
        public Module module;
        public JSONNode parameters;
        public ModuleData(Module module, JSONNode parameters, Service targetService)
        {
            this.module = module;
            this.parameters = parameters;
            PeriodicService svc = targetService as PeriodicService;
            if (svc != null)
            {
                // The service rate is written into the caller's node, which the same node in the
                // "targets" array also shows.
                this.parameters.Add("Time", new JSONData(svc.Rate));
            }
        }
    }

    /// <summary>
    /// Mirrors ModuleData, but pairs a syncpoint with its parameter node and adds the same "Time"
    /// entry for periodic services.
    /// </summary>
    protected struct SyncpointData
    {
        public SolbeRio.Syncpoint syncpoint;
        public JSONNode parameters;
        public SyncpointData(SolbeRio.Syncpoint syncpoint, JSONNode parameters, Service targetService)
        {
            this.syncpoint = syncpoint;
            this.parameters = parameters;
            PeriodicService svc = targetService as PeriodicService;
            if (svc != null)
            {
                this.parameters.Add("Time", new JSONData(svc.Rate));
            }
        }
    }
}
