/*
 * Turns service data into JSON values for module properties. Parse chooses by key; "color" goes
 * through GetServiceConnectedColor, which either passes the raw data through or normalizes entries
 * 1 to 3. Normalization uses a running min and max kept per service type in a static dictionary
 * that every call shares. ParseServiceArray builds an array from values held in a datastore.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

internal class MinMaxPair
{
    public MinMaxPair(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Min { get; set; }
    public float Max { get; set; }
}

public static class ServiceUtilities
{
    /// <summary>
    /// Lives for the whole process; each service type's range only ever widens.
    /// </summary>
    private static Dictionary<string, MinMaxPair> minMax;

    static ServiceUtilities()
    {
        minMax = new Dictionary<string, MinMaxPair>();
    }

    public static object ParseServiceArray(JSONArray array, DatastoreService ds, string datastoreKey, string key)
    {
        if(datastoreKey == null || ds == null)
        {
            Debug.Log("null datastoreKey or datastore");
            return null;
        }
        JSONNode dsValue = ds.Get(datastoreKey);

        if(dsValue == null)
        {
            Debug.Log("No value with key" + datastoreKey);
            return null;
        }

        JSONArray parameter = new JSONArray();
        for (int i = 0; i < array.Count; i++)
        {
            // Entries containing "ds" take datastore element 0 for "x" and element 1 for "y".
            // Setting parameter[i] at or past Count appends, so the result holds only the replaced
            // entries, in their order.
            if(array[i].Value.Contains("ds"))
            {
                if (array[i].Value.Contains("x"))
                {
                    parameter[i] = dsValue[0].Value;
                }
                else if (array[i].Value.Contains("y"))
                {
                    parameter[i] = dsValue[1].Value;
                }
            }


        }
        return DataUtilities.Parse(key, parameter);
    }
    /// <summary>
    /// Entries before start and from end onward are copied as strings. Inside the range, an entry
    /// containing "v" is used as a key into the data and normalized; any other entry takes Data[i]
    /// as a float.
    /// </summary>
    public static JSONArray Normalize(ServiceData serviceData, JSONArray parameters, int start, int end, string serviceType)
    {
        JSONArray normalized = new JSONArray();
        for (int i = 0; i < start; ++i)
        {
            normalized[i] = parameters[i].Value;
        }
        for (int i = start; i < end; ++i)
        {

            if(parameters[i].Value.Contains("v"))
            {
                normalized[i] = new JSONData(Normalize(serviceData.Data[parameters[i].Value].AsFloat, serviceType));
            } else
            {
                normalized[i] = new JSONData(serviceData.Data[i].AsFloat);
            }
            
        }
        for (int i = end; i < parameters.Count; ++i)
        {
            normalized[i] = parameters[i].Value;
        }
        return normalized;
    }

    private static float Normalize(float current, string serviceType)
    {
        MinMaxPair minMaxPair;
        if (minMax.TryGetValue(serviceType, out minMaxPair))
        {
            if (current < minMaxPair.Min)
            {
                minMaxPair.Min = current;
            }
            if (current > minMaxPair.Max)
            {
                minMaxPair.Max = current;
            }
            // A zero span, as on the first sample or when all samples are equal, returns the raw
            // value. Example: min 2, max 6, current 3 gives (3-2)/4 = 0.25.
            if (minMaxPair.Max - minMaxPair.Min == 0.0f)
            {
                return current;
            }

            return (current - minMaxPair.Min) / (minMaxPair.Max - minMaxPair.Min);
        }
        // The first sample seeds both bounds, so it is returned unscaled.
        minMax.Add(serviceType, new MinMaxPair(current, current));
        return current;
    }

    private static JSONArray GetServiceConnectedColor(JSONArray parameter, ServiceData serviceData)
    {
        // An empty parameter falls back to the default color. A true element 0 returns the raw
        // data array; otherwise indices 1 to 3 are normalized under the shared "color" range.
        if (parameter.Count == 0) parameter = DataUtilities.GetDefaultColorJSON();
        if (parameter[0].AsBool)
        {
            return serviceData.Data.AsArray;
        }
        return Normalize(serviceData, parameter, 1, 4, "color");
    }

    public static JSONNode Parse(string key, JSONNode parameters, ServiceData serviceData)
    {
        switch (key)
        {
            case "color":
                return GetServiceConnectedColor(parameters[key].AsArray, serviceData);
            case "Volume":
                return serviceData.Data[0];
            default:
                return serviceData.Data;
        }
    }
}
