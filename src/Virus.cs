/*
 * Module holding a target count read from NumberOfTargets in its parameters; Execute only shows it
 * and waits 0.7 s, and SerializeParams writes the count back.
 */
using System.Collections;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;

public class Virus : Module
{
    protected int NumberOfTargets;

    protected override void Initialize(JSONNode module)
    {
        NumberOfTargets = parameters["NumberOfTargets"].AsInt;
    }

    public override IEnumerator Execute()
    {
        SetVisible();

        yield return new WaitForSeconds(0.7f);
    }

    public override void SetInvisible()
    {
    }

    public override JSONClass SerializeParams()
    {
        JSONClass jsonParams = new JSONClass();
        // This writes the same key that Initialize reads, so a serialized module reloads with the
        // same count.
        jsonParams.Add("NumberOfTargets", DataUtilities.Serialize(NumberOfTargets));
        return jsonParams;
    }  
}
