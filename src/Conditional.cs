/*
 * Compares a datastore value, or a random number, with a fixed right-hand side and picks the if or
 * else clause. With exec set, the chosen clause is used as a syncpoint label and run through the
 * QList. Otherwise it must be an array, and it is passed to RawMorph for every service target.
 * SetTargetService binds the datastore as the target service, and Initialize must run before
 * Execute.
 */
using System.Collections;
using UnityEngine;
using SimpleJSON;
using UnityEngine.SceneManagement;

class Conditional : ServiceModule
{

    private string datastoreKey;
    private DatastoreService datastore;

    // comparison attributes
    private string mOperator;
    private string rhs;
    private JSONNode ifClause;
    private JSONNode elseClause;

    private bool exec;
    private string targetId;


    protected override void SetTargetService()
    {
        targetService = datastore = GetQList().ServiceManager.Datastore;
    }

    protected override void Initialize(JSONNode module)
    {
        base.Initialize(module);

        datastoreKey = module["params"]["datastoreKey"].Value;

        rhs = module["params"]["rhs"].Value;

        if (datastoreKey == null || datastoreKey.Length == 0 || rhs == null)
        {
            Debug.Log("datastore key/rhs empty");
        }

        if (rhs == string.Empty)
        {
            // A fixed placeholder replaces an empty rhs, so comparisons use a string that stored
            // values are unlikely to match; SerializeParams writes the placeholder back out.
            rhs = "%^&somethingQuiteUnlikely";
        }

        ifClause = module["params"]["ifClause"];
        elseClause = module["params"]["elseClause"];

        mOperator = module["params"]["operator"].Value;

        // exec stays false unless the parameters supply it.
        if (module["params"]["exec"] != null && module["params"]["exec"].Value != null)
        {
            exec = module["params"]["exec"].AsBool;
        }

        // Only validates: an unknown operator is logged here, and in Execute it leaves the chosen
        // clause null.
        switch (mOperator)
        {
            case "==":
                break;
            case "!=":
                break;
            case "<=":
                break;
            case ">=":
                break;
            default:
                Debug.Log("Invalid operator " + Label);
                break;
        }

    }
    public override IEnumerator Execute()
    {

        string data;

        // A key starting with "RandomPick" skips the datastore and compares a random integer from
        // 0 to 99, since the int overload of Range excludes its maximum.
        if (datastoreKey.IndexOf("RandomPick") != 0)
        {
            data = datastore.Get(datastoreKey);
        }
        else
        {
            data = (UnityEngine.Random.Range(0, 100)).ToString();
        }



        JSONNode jsonData = null;

        // A missing or empty value always takes the else clause, whatever the operator.
        if (data == null || data.Length == 0)
        {
            Debug.Log("No value with " + datastoreKey + ", evaluating to false.");
            jsonData = elseClause;
        }
        else
        {

            switch (mOperator)
            {
                case "==":
                    jsonData = (data.Equals(rhs)) ? ifClause : elseClause;
                    break;
                case "!=":
                    jsonData = (data.Equals(rhs)) ? elseClause : ifClause;
                    break;
                case "<=":
                    // Both sides must parse as integers, or int.Parse throws. For example, a
                    // RandomPick value of 42 with rhs "50" and "<=" picks the if clause.
                    jsonData = int.Parse(data) <= int.Parse(rhs) ? ifClause : elseClause;
                    break;
                case ">=":
                    jsonData = int.Parse(data) >= int.Parse(rhs) ? ifClause : elseClause;
                    break;
            }
        }

        if (jsonData != null)
        {
            if (exec)
            {
                int syncIndex = GetQList().GetSyncpointIndexByLabel(jsonData);
                if (syncIndex > -1)
                {
                    GetQList().Execute(syncIndex);
                }
                else
                {
                    Debug.Log(string.Format("No syncpoint with label {0}", jsonData));
                }
            }
            
            else if (jsonData.AsArray != null)
            {
                // Each target's "attr" parameter names the attribute that RawMorph sets from the
                // chosen array.
                foreach (ModuleData tgt in svc_targets)
                {
                    RawMorph(tgt.module, tgt.parameters["attr"].Value, jsonData.AsArray);
                }
            }
            else
            {
                Debug.Log("Unknown jsonData format" + jsonData.Value);
            }

        }
        else
        {
            Debug.Log("jsonData empty");
        }


        yield return null;

    }

    public override JSONClass SerializeParams()
    {
        JSONClass output = new JSONClass();
        output.Add("ifClause", ifClause);
        output.Add("elseClause", elseClause);
        output.Add("operator", mOperator);
        output.Add("datastoreKey", datastoreKey);
        output.Add("rhs", rhs);
        output.Add("exec", new JSONData(exec));

        return output;
    }
}
