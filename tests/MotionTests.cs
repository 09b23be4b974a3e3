/*
 * Checks the Morph and SimpleVolumeControl modules against the engine clock. Each test loads
 * modules, executes a syncpoint or feeds the control directly, advances time with Run or single
 * frames, and then reads transforms, material colours and volumes. Morph returns the JSON text of
 * one Morph module, so its calls can be appended to a module list.
 */
using SimpleJSON;
using UnityEngine;
using Xunit;

// Morph and SimpleVolumeControl, tweened on the engine's clock.
public class MotionTests : EngineTest
{
    /// <summary>
    /// Returns a leading comma followed by a Morph aimed at the module target, with Time 0.5 and
    /// one property. The more argument is spliced in before params to add top-level keys such as
    /// loop.
    /// </summary>
    private static string Morph(string target, string param, string value, string more = "")
    {
        return ",{\"type\":\"Morph\"" + more + ",\"params\":{\"id\":\"" + target + "\",\"Time\":0.5,\"params\":{\"" + param + "\":" + value + "}}}";
    }

    [Fact]
    public void MorphTweensColourTransformAndVolumeToTheirEndValues()
    {
        // Eight morphs run at once on four modules. The Glow morph names a property that a Plane
        // does not handle.
        QList q = LoadSyncpoints(
            "{\"type\":\"Plane\",\"id\":\"p\",\"params\":{\"color\":[false,1,1,1,1]}}," +
            "{\"type\":\"BackgroundPlane\",\"id\":\"bg\",\"params\":{\"color\":[false,0,0,0,1]}}," +
            "{\"type\":\"AudioPlay\",\"id\":\"ap\",\"params\":{\"Volume\":1}}," +
            "{\"type\":\"RandomAudio\",\"id\":\"ra\",\"params\":{\"Volume\":1}}" +
            Morph("p", "color", "[false,0,0,1,1]") + Morph("p", "position", "[1,2,3]") + Morph("p", "rotation", "[0,90,0]") +
            Morph("p", "scale", "[2,2,2]") + Morph("bg", "color", "[false,1,0,0,1]") + Morph("ap", "Volume", "0.2") +
            Morph("ra", "Volume", "0.3") + Morph("p", "Glow", "[1,1,1]"));
        q.Execute(0);
        // At 0.3 s into a 0.5 s morph, x is partway toward 1.
        Run(0.3f);
        Transform p = q.GetModuleByID("p").transform;
        Assert.InRange(p.position.x, 0.1f, 0.99f);
        // By 0.7 s every morph has ended exactly on its end value.
        Run(0.4f);
        Assert.Equal(new Color(0, 0, 1, 1), q.GetModuleByID("p").GetComponent<Renderer>().material.color);
        Assert.Equal(new Vector3(1, 2, 3), p.position);
        Assert.Equal(new Vector3(0, 90, 0), p.rotation.eulerAngles);
        Assert.Equal(new Vector3(2, 2, 2), p.localScale);
        Assert.Equal(new Color(1, 0, 0, 1), q.GetModuleByID("bg").GetComponent<Renderer>().material.color);
        Assert.Equal(0.2f, ((AudioPlay)q.GetModuleByID("ap")).Volume, 3);
        Assert.Equal(0.3f, ((RandomAudio)q.GetModuleByID("ra")).ASrc.volume, 3);
        // The unhandled Glow property is logged once and does not stop the other morphs.
        Assert.Equal(1, Count("UNHANDLED MORPH PROPERTY: Plane::Glow"));
    }

    [Fact]
    public void LoopingMorphStartsAgainEveryTimePeriodUntilHidden()
    {
        // The empty second syncpoint is executed later to hide the first.
        QList q = LoadSyncpoints("{\"type\":\"Plane\",\"id\":\"p\",\"params\":{\"color\":[false,1,1,1,1]}}" +
            Morph("p", "position", "[4,0,0]", ",\"loop\":true"), "");
        Transform p = q.GetModuleByID("p").transform;
        q.Execute(0);
        float last = 0, highest = 0;
        int restarts = 0;
        // 72 frames of 1/60 s make 1.2 s, which spans restarts near 0.5 s and 1.0 s of the 0.5 s
        // period. A drop of more than 2 in x marks one restart.
        for (int i = 0; i < 72; i++)
        {
            Engine.Frame(1f / 60f);
            if (p.position.x < last - 2) restarts++;
            last = p.position.x;
            highest = System.Math.Max(highest, last);
        }
        // Before each restart, x climbs past 3.8 toward 4.
        Assert.True(highest > 3.8f);
        Assert.Equal(2, restarts);

        // Once hidden, the loop ends after the period it is waiting in.
        q.Execute(1);
        // x ends on 4, the end value, and is still there 0.6 s later.
        Run(1.2f);
        Assert.Equal(4f, p.position.x, 3);
        Run(0.6f);
        Assert.Equal(4f, p.position.x, 3);
    }

    [Fact]
    public void VolumeControlStepsByTenthsAndSkipsStepsOutsideZeroToOne()
    {
        // Both audio modules start at 0.5, and the control steps the Volume of each through a 0.2
        // s tween.
        QList q = LoadSyncpoints("{\"type\":\"AudioPlay\",\"id\":\"ap\",\"params\":{\"Volume\":0.5}},{\"type\":\"RandomAudio\",\"id\":\"ra\",\"params\":{\"Volume\":0.5}}," +
            "{\"type\":\"SimpleVolumeControl\",\"params\":{\"serviceName\":\"Datastore\",\"Time\":0.2,\"targets\":[{\"id\":\"ap\",\"params\":{\"Volume\":\"v1\"}},{\"id\":\"ra\",\"params\":{\"Volume\":\"v1\"}}]}}");
        AudioPlay ap = (AudioPlay)q.GetModuleByID("ap");
        // The control is the third module of syncpoint 0 and is fed through Receive without
        // executing the syncpoint.
        SimpleVolumeControl svc = (SimpleVolumeControl)q.syncpoints[0].modules[2];

        // The second array entry drives the step: 1.2 moves both volumes from 0.5 to 0.7, and
        // Run(0.3f) waits past the 0.2 s tween.
        svc.Receive(new ServiceData(JSON.Parse("[0, 1.2]")));
        Run(0.3f);
        Assert.Equal(0.7f, ap.Volume, 3);
        Assert.Equal(0.7f, ((RandomAudio)q.GetModuleByID("ra")).Volume, 3);
        // A value of 4 would take the volume from 0.7 past one, so that step is skipped.
        svc.Receive(new ServiceData(JSON.Parse("[0, 4]")));
        Run(0.3f);
        Assert.Equal(0.7f, ap.Volume, 3);
        // A value of -2.5 brings the volume back down to 0.5, still inside zero to one.
        svc.Receive(new ServiceData(JSON.Parse("[0, -2.5]")));
        Run(0.3f);
        Assert.Equal(0.5f, ap.Volume, 3);
    }
}
