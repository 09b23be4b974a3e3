/*
 * Each time Execute runs, writes one fixed string value into the datastore under a configured key;
 * SerializeParams writes only that key and value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
class DatastorePut : Module
{
    private string datastoreKey;
    private string datastoreValue;
    private DatastoreService datastore;
    private bool shouldReflect;

    protected override void Initialize(JSONNode module)
    {

        datastore = GetQList().ServiceManager.Datastore;
        datastoreKey = module["params"]["datastoreKey"].Value;
        datastoreValue = module["params"]["datastoreValue"].Value;

        // An empty key is only logged; Execute still writes under it.
        if (datastoreKey.Length == 0)
        {
            Debug.Log("No datastoreKey given for DataStorePut - " + parentObject.name);
        }
    }

    public override JSONClass SerializeParams()
    {
        JSONClass output = new JSONClass();
        output.Add("datastoreKey", datastoreKey);
        output.Add("datastoreValue", datastoreValue);
        return output;
    }

    public override IEnumerator Execute()
    {
        // The string becomes a JSON node through SimpleJSON's implicit conversion and replaces any
        // value already under the key.
        datastore.Put(datastoreKey, datastoreValue);
        yield return null;
    }
}
