using SimpleJSON;

/// <summary>
/// The payload a service hands to its modules.
/// </summary>
public class ServiceData
{
    public JSONNode Data { get; private set; }

    public ServiceData(JSONNode data)
    {
        Data = data;
    }
}
