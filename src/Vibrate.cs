using System.Collections;

using UnityEngine;
using SimpleJSON;

public class Vibrate : Module
{
    protected int NumberOfVibrations;

    protected override void Initialize(JSONNode module)
    {
        NumberOfVibrations = 1;
        NumberOfVibrations = parameters["NumberOfVibrations"].AsInt;
    }

    /// <summary>
    /// Vibrates NumberOfVibrations times, 0.7 s apart; zero or a negative count gives no vibration.
    /// With Loop set and a count above zero, a fresh run starts after each pass, until hidden.
    /// </summary>
    public override IEnumerator Execute()
    {
		SetVisible ();
        for (int i = 0; i < NumberOfVibrations; i++) {
            Debug.Log ("Bzzzzzz2");
            Handheld.Vibrate();
            yield return new WaitForSeconds(0.7f);
        }
        if (Loop && NumberOfVibrations > 0)
        {
            StartCoroutine(Execute());
        }
    }

    public override void SetInvisible()
    {
        StopAllCoroutines();
    }

    public override JSONClass SerializeParams()
    {
        JSONClass jsonParams = new JSONClass();
        jsonParams.Add("NumberOfVibrations", DataUtilities.Serialize(NumberOfVibrations));
        return jsonParams;
    }
}
