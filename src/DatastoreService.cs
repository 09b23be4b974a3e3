/*
 * An in-memory key-value store of JSON nodes, also exposed through GetServiceData. The dictionary
 * is created in Awake, so every call must come after Unity has awakened the component.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON; // JSON library

/// <summary>
/// Key, Values are saved and retrieved here!
/// </summary>
public class DatastoreService : SimpleService
{

    private Dictionary<string, JSONNode> values;

    private void Awake()
    {
        values = new Dictionary<string, JSONNode>();
    }

    public void Put(string key, JSONNode value)
    {
        // A later put for the same key overwrites the earlier value.
        values[key] = value;
    }

    /// <summary>
    /// Only logs an absent key; it returns nothing.
    /// </summary>
    public void Query(string key)
    {
        JSONNode val;
        if (!values.TryGetValue(key, out val))
        {
            Debug.Log(string.Format("Key {0} not present in datastore", key));
        }
    }


    /// <summary>
    /// A missing key returns null instead of throwing, and callers test for that.
    /// </summary>
    public JSONNode Get(string key)
    {
        JSONNode val;
        if (values.TryGetValue(key, out val))
        {
            return val;
        }
        else
        {
            return null;
        }
    }

    public override JSONNode GetServiceData(string key)
    {
        return Get(key);
    }

}
