using SimpleJSON;

/// <summary>
/// A service that does not push: modules pull its values by key.
/// </summary>
public abstract class SimpleService : Service
{
    public abstract JSONNode GetServiceData(string key);
}
