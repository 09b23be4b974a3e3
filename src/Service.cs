using UnityEngine;
using SimpleJSON;

/// <summary>
/// A source of data for modules, made by the ServiceManager from its cue-list entry.
/// </summary>
public abstract class Service : MonoBehaviour
{
    protected QList qlist;

    public string ServiceName { get; set; }

    public virtual void Create(QList qlist, JSONNode serviceData)
    {
        this.qlist = qlist;
        if (ServiceName == null)
        {
            ServiceName = GetType().Name;
        }
        Initialize(serviceData);
    }

    protected virtual void Initialize(JSONNode serviceData)
    {
    }

    public virtual void Enable()
    {
        enabled = true;
    }

    public virtual void Disable()
    {
        enabled = false;
    }
}
