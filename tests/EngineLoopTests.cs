/*
 * Builds the EventServer scene and then, after Engine.Reset, the Client scene, checking what each
 * has ready after 0.1 s of frames. The server scene should have a network manager with a
 * matchmaker and the Persistent tag. The client scene should show its ChooseEvt_Txt text and keep
 * the AR camera's Vuforia behaviour disabled.
 */
using UnityEngine;
using Xunit;

// The engine loop as the project's own components rely on it.
public class EngineLoopTests : EngineTest
{
    [Fact]
    public void ServerSceneStartsWithoutConfigAndClientSceneShowsItsTitle()
    {
        Engine.SceneName = "EventServer";
        Program.BuildScene("EventServer");
        Run(0.1f);
        Assert.NotNull(UnityEngine.Networking.NetworkManager.singleton.matchMaker);
        Assert.Equal("Persistent", GameObject.Find("NetworkManager").tag);

        // Reset clears the server scene before the client scene is built within the same test.
        Engine.Reset();
        Program.BuildScene("Client");
        Run(0.1f);
        Assert.Contains(Engine.DescribeScreen(), l => l.StartsWith("ui-text ChooseEvt_Txt"));
        Assert.False(GameObject.Find("ARCamera").GetComponent<Vuforia.VuforiaBehaviour>().enabled);
    }
}
