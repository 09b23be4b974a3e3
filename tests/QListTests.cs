/*
 * Exercises QList and the modules that run without devices. Each test loads a cue list with Load
 * or LoadSyncpoints, executes syncpoints, advances the clock with Run, and checks visibility,
 * colours, transforms, the datastore and lastExecutedSyncpoint. Shown treats a module as visible
 * only when its object is active in the hierarchy and its renderer is enabled. The Conductor test
 * also waits in real time, through sleeps and WaitFor, for the service's ticks. The last test
 * serializes modules and loads them again to compare the copies.
 */
using System.Threading;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The cue list, its syncpoints and services, and the modules that need no device.
public class QListTests : EngineTest
{
    private static bool Shown(QList q, string id)
    {
        Module m = q.GetModuleByID(id);
        return m.gameObject.activeInHierarchy && m.GetComponent<Renderer>().enabled;
    }

    [Fact]
    public void SyncpointsRunInOrderWithDelaysAndHideThePreviousOne()
    {
        // Plane a waits 0.5 s before and 0.5 s after, and b follows it. The second syncpoint holds
        // c, labelled C.
        QList q = LoadSyncpoints(
            "{\"type\":\"Plane\",\"id\":\"a\",\"preDelay\":0.5,\"postDelay\":0.5,\"params\":{\"color\":[false,1,0,0,1]}}," +
            "{\"type\":\"Plane\",\"id\":\"b\",\"params\":{\"color\":[false,1,1,1,1]}}",
            "{\"type\":\"Plane\",\"id\":\"c\",\"label\":\"C\",\"params\":{\"color\":[false,1,1,1,1]}}");
        Assert.True(q.IsLoaded);
        Assert.Equal(new[] { 2 }, q.chunkSizes);
        // Labels resolve to indices, with -1 for an unknown label. A module's label becomes its
        // object name, and an unknown id gives null.
        Assert.Equal(1, q.GetSyncpointIndexByLabel("sp1"));
        Assert.Equal(-1, q.GetSyncpointIndexByLabel("none"));
        Assert.Equal("C", q.GetModuleByID("c").name);
        Assert.Null(q.GetModuleByID("none"));
        // Modules stay hidden until their syncpoint runs.
        Assert.False(Shown(q, "a"));

        q.Execute(0);
        // At 0.3 s, a is still inside its 0.5 s pre-delay. By 0.7 s it shows in its red.
        Run(0.3f);
        Assert.False(Shown(q, "a"));
        Run(0.4f);
        Assert.True(Shown(q, "a"));
        Assert.Equal(new Color(1, 0, 0, 1), q.GetModuleByID("a").GetComponent<Renderer>().material.color);
        // b waits through a's pre-delay and post-delay, 0.5 + 0.5 = 1.0 s, so it is hidden at 0.7
        // s and shown at 1.2 s.
        Assert.False(Shown(q, "b"));
        Run(0.5f);
        Assert.True(Shown(q, "b"));

        // Executing syncpoint 1 hides the modules of syncpoint 0 and shows c.
        q.Execute(1);
        Assert.Equal(1, q.lastExecutedSyncpoint);
        Run(0.1f);
        Assert.False(Shown(q, "a"));
        Assert.False(Shown(q, "b"));
        Assert.True(Shown(q, "c"));

        // Index 7 is past the last syncpoint and is ignored, and disableSyncpoints hides whatever
        // is showing.
        q.Execute(7);
        Assert.Equal(1, q.lastExecutedSyncpoint);
        q.disableSyncpoints();
        Assert.False(Shown(q, "c"));
    }

    [Fact]
    public void BackgroundPlaneIsKeptOnceAndComesBackWithItsSyncpoint()
    {
        // Only the first BackgroundPlane is kept as the background.
        QList q = LoadSyncpoints(
            "{\"type\":\"BackgroundPlane\",\"id\":\"bg\",\"params\":{\"color\":[false,0,0,1,1]}}",
            "{\"type\":\"BackgroundPlane\",\"id\":\"bg2\",\"params\":{\"color\":[false,0,1,0,1]}}");
        Module bg = q.GetModuleByID("bg"), bg2 = q.GetModuleByID("bg2");
        // The first shows at load without any syncpoint run. The second is inactive, is labelled
        // BackgroundPlaneDuplicate, and its color property is the first one's material itself.
        Assert.True(Shown(q, "bg"));
        Assert.False(bg2.gameObject.activeSelf);
        Assert.Equal("BackgroundPlaneDuplicate", bg2.Label);
        Assert.Same(bg.GetComponent<Renderer>().material, bg2.GetBaseProperty("color"));

        q.Execute(0);
        Run(0.1f);
        // Running the second's syncpoint swaps to it, and running the first's again brings back bg
        // with its own blue.
        q.Execute(1);
        Run(0.1f);
        Assert.False(bg.gameObject.activeSelf);
        Assert.True(Shown(q, "bg2"));
        q.Execute(0);
        Run(0.1f);
        Assert.True(Shown(q, "bg"));
        Assert.Equal(new Color(0, 0, 1, 1), bg.GetComponent<Renderer>().material.color);
    }

    [Theory]
    [InlineData("==", "5", "5", "yes")]
    [InlineData("==", "4", "5", "no")]
    [InlineData("!=", "4", "5", "yes")]
    [InlineData("!=", null, "5", "no")]
    [InlineData("<=", "4", "5", "yes")]
    [InlineData("<=", "6", "5", "no")]
    [InlineData(">=", "6", "5", "yes")]
    [InlineData(">=", "4", "5", "no")]
    public void ConditionalJumpsByItsOperator(string op, string stored, string rhs, string expected)
    {
        // Syncpoint 0 compares the stored k with rhs and, because exec is set, jumps to the
        // syncpoint labelled yes or no. Those labels are assigned after loading.
        QList q = LoadSyncpoints(
            "{\"type\":\"Conditional\",\"params\":{\"datastoreKey\":\"k\",\"operator\":\"" + op + "\",\"rhs\":\"" + rhs +
            "\",\"exec\":true,\"ifClause\":\"yes\",\"elseClause\":\"no\"}}", "", "");
        q.syncpoints[1].label = "yes";
        q.syncpoints[2].label = "no";
        // With nothing stored, != still takes the else branch, as the null row expects.
        if (stored != null) q.ServiceManager.Datastore.Put("k", stored);
        q.Execute(0);
        Run(0.2f);
        Assert.Equal(expected, q.syncpoints[q.lastExecutedSyncpoint].label);
    }

    [Fact]
    public void ConditionalAppliesItsArrayToTargetsAndDrawsRandomPicks()
    {
        // This Conditional applies its if or else array to p's color instead of jumping.
        // RandomPick compares >= 0 here, so the green if array wins.
        QList q = LoadSyncpoints(
            "{\"type\":\"Plane\",\"id\":\"p\",\"params\":{\"color\":[false,1,1,1,1]}}," +
            "{\"type\":\"Conditional\",\"params\":{\"datastoreKey\":\"RandomPick\",\"operator\":\">=\",\"rhs\":\"0\"," +
            "\"ifClause\":[false,0,1,0,1],\"elseClause\":[false,1,0,0,1],\"targets\":[{\"id\":\"p\",\"attr\":\"color\"}]}}");
        q.Execute(0);
        Run(0.2f);
        Assert.Equal(new Color(0, 1, 0, 1), q.GetModuleByID("p").GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void ServiceModuleSetsModulePropertiesFromTheDatastore()
    {
        // Empty target values make the ServiceModule read the datastore keys of the same names,
        // Volume and LPFCutoff.
        QList q = LoadSyncpoints(
            "{\"type\":\"AudioPlay\",\"id\":\"ap\",\"params\":{\"Volume\":1}}," +
            "{\"type\":\"ServiceModule\",\"params\":{\"serviceName\":\"Datastore\",\"targets\":[{\"id\":\"ap\",\"params\":{\"Volume\":\"\",\"LPFCutoff\":\"\"}}]}}");
        q.ServiceManager.Datastore.Put("Volume", "0.25");
        q.ServiceManager.Datastore.Put("LPFCutoff", "800");
        q.Execute(0);
        Run(0.2f);
        AudioPlay ap = (AudioPlay)q.GetModuleByID("ap");
        // The Volume also reaches the AudioSource.
        Assert.Equal(0.25f, ap.Volume);
        Assert.Equal(0.25f, ap.ASrc.volume);
        Assert.Equal(800f, ap.LPFCutoff);
    }

    [Fact]
    public void ConductorTicksPushServiceModulesAndRunDeferredSyncpoints()
    {
        // The Conductor service ticks with secondIncrement 2. On a tick, the ServiceModule pushes
        // p's position and DeferredExecution runs the syncpoint labelled later.
        QList q = Load("{\"services\":[{\"type\":\"ConductorService\",\"secondIncrement\":2}],\"syncpoints\":[" +
            "{\"label\":\"watch\",\"modules\":[{\"type\":\"Plane\",\"id\":\"p\",\"params\":{\"position\":[1,1,1],\"color\":[false,1,1,1,1]}}," +
            "{\"type\":\"ServiceModule\",\"params\":{\"serviceName\":\"Conductor\",\"targets\":[{\"id\":\"p\",\"params\":{\"position\":[]}}]}}," +
            "{\"type\":\"DeferredExecution\",\"params\":{\"serviceName\":\"Conductor\",\"targets\":[{\"id\":\"later\"}]}}]}," +
            "{\"label\":\"later\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"ran\",\"datastoreValue\":\"yes\"}}]}]}");
        // The service is found both as Conductor and by its type name.
        Assert.Same(q.ServiceManager.GetService("Conductor"), q.ServiceManager.GetService("ConductorService"));
        q.Execute(0);
        // Up to 400 frames with 10 ms sleeps each, at least 4 s of real time, wait for the
        // deferred jump.
        for (int i = 0; i < 400 && q.lastExecutedSyncpoint == 0; i++)
        {
            Engine.Frame(0.02f);
            Thread.Sleep(10);
        }
        Run(0.2f);
        Assert.Equal(1, q.lastExecutedSyncpoint);
        Assert.Equal("yes", (string)q.ServiceManager.Datastore.Get("ran"));
        // The position pushed by a tick moves p from 1,1,1 to zero.
        Assert.Equal(Vector3.zero, q.GetModuleByID("p").transform.position);
        Assert.Equal(0, Count("exception:"));

        // With an increment of 1 it ticks every second.
        Object.DestroyImmediate(q.gameObject);
        // The first list is destroyed before the baseline count is taken, and the new list must
        // add at least two NotifyWrapper lines within 3 s.
        int ticks = Count("NotifyWrapper");
        Load("{\"services\":[{\"type\":\"ConductorService\",\"secondIncrement\":1}],\"syncpoints\":[]}");
        Assert.True(WaitFor(() => Count("NotifyWrapper") >= ticks + 2, 3));
    }

    [Fact]
    public void DatastoreValuesAddOrMultiplyAndColoursFollowThemAtExecute()
    {
        // p's red is read from lvl at execute, and m's morph also takes its end red from lvl.
        QList q = LoadSyncpoints("{\"type\":\"Plane\",\"id\":\"p\",\"params\":{\"color\":[false,\"DS::lvl|0.02\",0,0,1]}}," +
            "{\"type\":\"Plane\",\"id\":\"m\",\"params\":{\"color\":[false,0,0,0,1]}},{\"type\":\"Morph\",\"params\":{\"id\":\"m\",\"Time\":0.1," +
            "\"params\":{\"color\":[false,\"DS::lvl|0.01\",0,0,1],\"position\":[1,1,1]}}}");
        DatastoreService ds = q.ServiceManager.Datastore;
        ds.Put("lvl", "50");
        // After DS:: comes a key, then either a plus sign to add or a bare factor to multiply: 50
        // + 0.1 = 50.1 and 50 × 0.01 = 0.5. A missing key gives 0, and a plain number is parsed as
        // it stands.
        Assert.Equal(50.1f, DataUtilities.GetFloatWithDSCheck("DS::lvl|+0.1"), 3);
        Assert.Equal(0.5f, DataUtilities.GetFloatWithDSCheck("DS::lvl|0.01"), 3);
        Assert.Equal(0f, DataUtilities.GetFloatWithDSCheck("DS::none|+1"));
        Assert.Equal(0.75f, DataUtilities.GetFloatWithDSCheck("0.75"));

        q.Execute(0);
        Run(0.1f);
        // 50 × 0.02 gives p a red of 1.
        Assert.Equal(1f, q.GetModuleByID("p").GetComponent<Renderer>().material.color.r, 3);
        Run(0.2f);
        // After the 0.1 s morph, m's red is 50 × 0.01 = 0.5.
        Assert.Equal(0.5f, q.GetModuleByID("m").GetComponent<Renderer>().material.color.r, 3);
    }

    [Fact]
    public void VirusMakesItsSyncpointPeerToPeer()
    {
        // A Virus makes its own syncpoint peer to peer with its NumberOfTargets, and the syncpoint
        // without one stays ordinary.
        QList q = LoadSyncpoints("{\"type\":\"Virus\",\"id\":\"v\",\"params\":{\"NumberOfTargets\":3}}", "");
        Assert.True(q.syncpoints[0].IsP2P);
        Assert.Equal(3, q.syncpoints[0].P2PTargetCount);
        Assert.False(q.syncpoints[1].IsP2P);
        q.GetModuleByID("v").parameters["NumberOfTargets"] = "5";
        // The changed parameter takes effect once RelinkGoToQViruses runs.
        q.RelinkGoToQViruses();
        Assert.Equal(5, q.syncpoints[0].P2PTargetCount);
    }

    [Fact]
    public void SerializeGivesWhatCreateReadsBack()
    {
        // One module of each kind whose state is worth checking after a round trip.
        QList q = LoadSyncpoints(
            "{\"type\":\"Plane\",\"id\":\"p\",\"label\":\"turned\",\"preDelay\":1,\"loop\":true,\"params\":{\"position\":[1,2,3],\"rotation\":[0,90,0],\"localScale\":[2,2,2],\"color\":[false,0,1,0,1]}}," +
            "{\"type\":\"Virus\",\"id\":\"v\",\"params\":{\"NumberOfTargets\":4}}," +
            "{\"type\":\"Vibrate\",\"id\":\"vb\",\"params\":{\"NumberOfVibrations\":2}}," +
            "{\"type\":\"Morph\",\"id\":\"m\",\"params\":{\"id\":\"p\",\"Time\":1,\"params\":{\"position\":[0,0,0]}}}," +
            "{\"type\":\"AudioPlay\",\"id\":\"ap\",\"params\":{\"Volume\":1}}," +
            "{\"type\":\"DatastorePut\",\"id\":\"d\",\"params\":{\"datastoreKey\":\"Volume\",\"datastoreValue\":\"0.25\"}}," +
            "{\"type\":\"ServiceModule\",\"id\":\"s\",\"params\":{\"serviceName\":\"Datastore\",\"targets\":[{\"id\":\"ap\",\"params\":{\"Volume\":\"\"}}]}}");
        JSONArray modules = new JSONArray();
        foreach (Module m in q.syncpoints[0].modules) modules.Add(m.Serialize());
        // Each id gets a 2 appended, and the Morph and ServiceModule references are renamed to
        // match, so the copies point at each other.
        foreach (JSONNode m in modules) m["id"] = m["id"] + "2";
        modules[3]["params"]["id"] = "p2";
        modules[6]["params"]["targets"][0]["id"] = "ap2";
        Object.DestroyImmediate(q.gameObject);

        // The serialized modules are read back into a new list.
        QList again = Load("{\"syncpoints\":[{\"label\":\"copy\",\"modules\":" + modules.ToString() + "}]}");
        Module p = again.GetModuleByID("p2");
        Assert.Equal("turned", p.Label);
        Assert.Equal(1f, p.Timings.Predelay);
        Assert.True(p.Loop);
        Assert.Equal(new Vector3(1, 2, 3), p.transform.position);
        Assert.Equal(new Vector3(0, 90, 0), p.transform.rotation.eulerAngles);
        Assert.Equal(new Vector3(2, 2, 2), p.transform.localScale);
        Assert.Equal(new Color(0, 1, 0, 1), p.GetComponent<Renderer>().material.color);
        Assert.Equal(4, again.syncpoints[0].P2PTargetCount);
        Assert.Equal(2, again.GetModuleByID("vb2").Serialize()["params"]["NumberOfVibrations"].AsInt);
        Morph morph = (Morph)again.GetModuleByID("m2");
        // The morph finds its target by the new id p2.
        Assert.Same(p, morph.Target);
        Assert.Equal(Vector3.zero, (Vector3)morph.GetMorphItemValue("position"));

        // Retargeting to v2 and initializing again leaves the position end value at zero.
        morph.SetTargetModuleId("v2");
        Assert.Same(again.GetModuleByID("v2"), morph.Target);
        morph.Initialize();
        Assert.Equal(Vector3.zero, (Vector3)morph.GetMorphItemValue("position"));

        // The stored value and the service's target reach the copied AudioPlay.
        again.Execute(0);
        Run(1.2f);
        Assert.Equal(0.25f, ((AudioPlay)again.GetModuleByID("ap2")).Volume);
    }
}
