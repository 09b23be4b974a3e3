using SimpleJSON;

/// <summary>
/// Seconds to wait before a module starts and before the next one does.
/// </summary>
public class Timings
{
    public float Predelay { get; set; }

    public float Postdelay { get; set; }

    public Timings()
    {
    }

    public Timings(JSONNode json)
    {
        Predelay = json["preDelay"].AsFloat;
        Postdelay = json["postDelay"].AsFloat;
    }
}
