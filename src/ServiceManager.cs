using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Holds the Datastore, always there, and each service the cue list names by "type", all on the
/// QList's object.
/// </summary>
public class ServiceManager
{
    private List<Service> services = new List<Service>();

    public DatastoreService Datastore { get; private set; }

    public ServiceManager(QList qlist, JSONArray serviceList)
    {
        Datastore = qlist.gameObject.AddComponent<DatastoreService>();
        Datastore.ServiceName = "Datastore";
        Datastore.Create(qlist, new JSONClass());
        services.Add(Datastore);

        foreach (JSONNode json in serviceList)
        {
            string type = json["type"];
            System.Type serviceType = typeof(Service).Assembly.GetType(type ?? string.Empty);
            if (serviceType == null || !typeof(Service).IsAssignableFrom(serviceType))
            {
                Debug.Log("No service type " + type);
                continue;
            }
            Service service = (Service)qlist.gameObject.AddComponent(serviceType);
            service.Create(qlist, json);
            services.Add(service);
        }
    }

    /// <summary>
    /// By the service's own name (e.g. "Conductor", "Datastore") or its type; null when absent.
    /// </summary>
    public Service GetService(string name)
    {
        return services.Find(s => s.ServiceName == name || s.GetType().Name == name);
    }

    public void Stop()
    {
        foreach (Service s in services)
        {
            s.Disable();
            s.CancelInvoke();
        }
    }
}
