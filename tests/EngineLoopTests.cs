using UnityEngine;
using Xunit;

// The engine loop as the project's own components rely on it.
public class EngineLoopTests : EngineTest
{
    [Fact]
    public void ComponentsRunThroughAwakeStartUpdateAndWaitForSeconds()
    {
        GameObject nm = new GameObject("NetworkManager");
        nm.AddComponent<PersistentBehaviour>();
        QList q = LoadSyncpoints(
            "{\"type\":\"Vibrate\",\"params\":{\"NumberOfVibrations\":2}}",
            "{\"type\":\"SimpleAccelerometer\",\"params\":{\"shakeThreshold\":1,\"throttle\":2,\"resetTime\":5,\"callbackSP\":\"sp0\"}}");

        // Awake ran inside AddComponent: the datastore takes values at once.
        q.ServiceManager.Datastore.Put("k", "v");
        Assert.Equal("v", (string)q.ServiceManager.Datastore.Get("k"));

        // Start runs before the first Update.
        Assert.Equal("Untagged", nm.tag);
        Engine.Frame(0.01f);
        Assert.Equal("Persistent", nm.tag);

        // Update: the accelerometer sees a shake and runs its callback syncpoint, whose Vibrate
        // waits 0.7 s between its two vibrations.
        q.Execute(1);
        Run(0.1f);
        Input.acceleration = new Vector3(0, 0, 5);
        Engine.Frame(0.01f);
        Input.acceleration = Vector3.zero;
        Run(0.1f);
        Assert.Equal(1, Count("[device] Vibrate"));
        Run(0.5f);
        Assert.Equal(1, Count("[device] Vibrate"));
        Run(0.3f);
        Assert.Equal(2, Count("[device] Vibrate"));
        Run(1f);
        Assert.Equal(2, Count("[device] Vibrate"));
    }

    [Fact]
    public void ServerSceneStartsWithoutConfigAndClientSceneShowsItsTitle()
    {
        Engine.SceneName = "EventServer";
        Program.BuildScene("EventServer");
        Run(0.1f);
        Assert.NotNull(UnityEngine.Networking.NetworkManager.singleton.matchMaker);
        Assert.Equal("Persistent", GameObject.Find("NetworkManager").tag);

        Engine.Reset();
        Program.BuildScene("Client");
        Run(0.1f);
        Assert.Contains(Engine.DescribeScreen(), l => l.StartsWith("ui-text ChooseEvt_Txt"));
        Assert.False(GameObject.Find("ARCamera").GetComponent<Vuforia.VuforiaBehaviour>().enabled);
    }
}
