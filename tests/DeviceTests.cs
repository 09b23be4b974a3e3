/*
 * Drives the device-facing modules through a fresh engine per test. Each test loads a cue list
 * with LoadSyncpoints, executes a syncpoint and advances the engine clock with Run. It then acts
 * as the user would, through Engine.Tap, Engine.Type, the on-screen keyboard, acceleration input
 * or tracking status. Finally it reads back the screen description, device log lines counted by
 * Count, the datastore and lastExecutedSyncpoint. Shown filters the screen description by a prefix
 * such as "gui button" or "ui-button". The tracking and operator tests build a scene with
 * Program.BuildScene first, because they look up the image target and the NetworkManager from it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Vuforia;
using Xunit;

// What the screens show and the device modules, driven by the host's taps and device input.
public class DeviceTests : EngineTest
{
    /// <summary>
    /// Returns the screen-description lines that start with the prefix, in the order DescribeScreen
    /// gives them, so asserts on whole arrays also check that order.
    /// </summary>
    private static string[] Shown(string prefix)
    {
        return Engine.DescribeScreen().Where(l => l.StartsWith(prefix)).ToArray();
    }

    [Fact]
    public void ButtonsStackOrTakeTheirPositionsStoreTheirValueAndJump()
    {
        // Syncpoint 0 holds three buttons that jump to sp1, to sp2 or to c, which labels no
        // syncpoint. Syncpoint 1 holds one button back to sp0, and the trailing empty string adds
        // the empty syncpoint 2 so that sp2 exists.
        QList q = LoadSyncpoints(
            "{\"type\":\"Button\",\"params\":{\"datastoreKey\":\"pick\",\"callbackSP\":\"vX\",\"buttons\":[" +
            "{\"label\":\"A\",\"value\":\"sp1\",\"positions\":[]},{\"label\":\"B\",\"value\":\"sp2\",\"positions\":[]}," +
            "{\"label\":\"C\",\"value\":\"c\",\"positions\":[0.5,0.5,0.25,0.1]}]}}",
            "{\"type\":\"Button\",\"params\":{\"datastoreKey\":\"again\",\"callbackSP\":\"sp0\",\"buttons\":[{\"label\":\"back\",\"value\":\"1\",\"positions\":[]}]}}",
            "");
        q.Execute(0);
        Run(0.1f);
        // A and B have empty positions and stack down one column, with B 153.6 below A at the same
        // size. C's four given numbers, 0.5, 0.5, 0.25 and 0.1, place it at 360,640 with a size of
        // 180x128.
        Assert.Equal(new[] { "gui button [144,0 432x128] \"A\"", "gui button [144,153.6 432x128] \"B\"", "gui button [360,640 180x128] \"C\"" },
            Shown("gui button"));

        // Tapping B stores its value "sp2" under the datastore key, jumps to the syncpoint that
        // value names (index 2) and takes every button off the screen.
        Assert.True(Engine.Tap("B"));
        Run(0.1f);
        Assert.Equal("sp2", (string)q.ServiceManager.Datastore.Get("pick"));
        Assert.Equal(2, q.lastExecutedSyncpoint);
        Assert.Empty(Shown("gui button"));

        // With the value "1", which names no syncpoint, the jump lands on callbackSP sp0, and "1"
        // is still stored.
        q.Execute(1);
        Run(0.1f);
        Engine.Tap("back");
        Run(0.1f);
        Assert.Equal("1", (string)q.ServiceManager.Datastore.Get("again"));
        Assert.Equal(0, q.lastExecutedSyncpoint);
    }

    /// <summary>
    /// Holds a z acceleration of x for one 1/60 s frame and then gives one frame at rest, so each
    /// call is a single spike and back.
    /// </summary>
    private static void Shake(float x)
    {
        Input.acceleration = new Vector3(0, 0, x);
        Engine.Frame(1f / 60f);
        Input.acceleration = Vector3.zero;
        Engine.Frame(1f / 60f);
    }

    [Fact]
    public void ShakesCountTowardsTheThrottleWithinResetTime()
    {
        // Threshold 1 lets the spikes of 5 from Shake register. Syncpoint 1's DatastorePut writes
        // "shaken" only when the shakes reach the callback.
        QList q = LoadSyncpoints(
            "{\"type\":\"SimpleAccelerometer\",\"params\":{\"shakeThreshold\":1,\"throttle\":4,\"resetTime\":0.5,\"callbackSP\":\"sp1\"}}",
            "{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"shaken\",\"datastoreValue\":\"yes\"}}");
        q.Execute(0);
        Run(0.1f);

        // Shakes further apart than resetTime do not reach the throttle; three each within it of
        // the last do, though the first and the third are further apart.
        for (int i = 0; i < 3; i++)
        {
            Shake(5);
            Run(0.7f);
        }
        // Shakes 0.7 s apart are past resetTime 0.5, so the count never builds up to the throttle.
        Assert.Null(q.ServiceManager.Datastore.Get("shaken"));

        for (int i = 0; i < 3; i++)
        {
            Shake(5);
            Run(0.35f);
        }
        Assert.Equal("yes", (string)q.ServiceManager.Datastore.Get("shaken"));
        // The callback runs sp1's module while lastExecutedSyncpoint still reads 0.
        Assert.Equal(0, q.lastExecutedSyncpoint);
        Input.acceleration = Vector3.zero;
    }

    [Fact]
    public void VibrateRepeatsWhenLoopingUntilHiddenAndWebPagesOpen()
    {
        // Syncpoint 0 loops two vibrations. Syncpoint 1 loops zero vibrations and opens a page, so
        // it can add only the OpenURL line.
        QList q = LoadSyncpoints("{\"type\":\"Vibrate\",\"loop\":true,\"params\":{\"NumberOfVibrations\":2}}," +
            "{\"type\":\"Vibrate\",\"loop\":true,\"params\":{\"NumberOfVibrations\":0}}," +
            "{\"type\":\"OpenWebPage\",\"params\":{\"URL\":\"http://events.example/more\"}}", "");
        q.Execute(0);
        Run(3f);
        // The range accepts 4 or 5 lines for a pair of vibrations repeated within 3 s.
        Assert.InRange(Count("[device] Vibrate"), 4, 5);
        int before = Count("[device] Vibrate");
        // Executing syncpoint 1 hides syncpoint 0, which ends its loop, so 2 more seconds add no
        // vibration line.
        q.Execute(1);
        Run(2f);
        Assert.Equal(before, Count("[device] Vibrate"));
        Assert.Equal(1, Count("[device] OpenURL http://events.example/more"));
    }

    [Fact]
    public void TweetIsCutTo140AndSharedOnceAndACancelSharesNothing()
    {
        // The trailing empty syncpoint gives the test a syncpoint 1 to pass through between two
        // tweets.
        QList q = LoadSyncpoints("{\"type\":\"Tweet\",\"params\":{\"URL\":\"http://show.example/\"}}", "");
        q.Execute(0);
        Run(0.1f);
        // Engine.Type feeds the open on-screen keyboard, and of the 150 typed characters only 140
        // are kept.
        Assert.True(Engine.Type(new string('a', 150)));
        Run(0.05f);
        Assert.Equal(140, TouchScreenKeyboard.current.text.Length);
        // Setting done ends editing. The module then opens one tweet-intent URL carrying the 140
        // characters, the escaped show URL, an empty related field and lang en, and it closes the
        // keyboard.
        TouchScreenKeyboard.current.done = true;
        Run(0.2f);
        Assert.Equal(1, Count("[device] OpenURL http://twitter.com/intent/tweet?text=" + new string('a', 140) + "&url=http%3A%2F%2Fshow.example%2F&related=&lang=en"));
        Assert.False(TouchScreenKeyboard.current.active);

        // Going to syncpoint 1 and back to 0 starts a second tweet on a fresh keyboard.
        q.Execute(1);
        Run(0.1f);
        q.Execute(0);
        Run(0.1f);
        Engine.Type("never mind");
        // A cancelled keyboard opens no URL, so the count of all OpenURL lines stays at the first
        // tweet's one.
        TouchScreenKeyboard.current.wasCanceled = true;
        Run(0.2f);
        Assert.Equal(1, Count("[device] OpenURL"));
    }

    [Fact]
    public void VideoControlsToggleRestartAndTheEndOrCloseRunsTheCallback()
    {
        Program.BuildScene("Client");
        // The webAssets entry named like the module id v gives the player its URL. autoPlay starts
        // playback, and showControls puts the three buttons on the screen.
        QList q = LoadSyncpoints("{\"type\":\"VideoPlay\",\"id\":\"v\",\"params\":{\"showControls\":true,\"autoPlay\":true,\"callbackSP\":\"sp1\"}," +
            "\"webAssets\":[{\"name\":\"v\",\"url\":\"http://events.example/v.mp4\"}]}", "");
        VideoPlayer player = q.GetModuleByID("v").GetComponent<VideoPlayer>();
        q.Execute(0);
        Run(0.1f);
        Assert.Equal(new[] { "ui-button Button_Close", "ui-button Button_PFS", "ui-button Button_PS" }, Shown("ui-button"));
        Assert.True(player.isPlaying);
        Assert.Equal("http://events.example/v.mp4", player.url);

        // Button_PS toggles between pause and play.
        Engine.Tap("Button_PS");
        Assert.False(player.isPlaying);
        Engine.Tap("Button_PS");
        Assert.True(player.isPlaying);
        // From frame 90, Button_PFS goes back to frame 0 and leaves the player playing.
        player.frame = 90;
        Engine.Tap("Button_PFS");
        Assert.Equal(0, player.frame);
        Assert.True(player.isPlaying);

        // Reaching the end through EndVideo makes the module jump to callbackSP sp1, stop the
        // player and take its buttons off the screen.
        player.EndVideo();
        Run(0.1f);
        Assert.Equal(1, q.lastExecutedSyncpoint);
        Assert.False(player.isPlaying);
        Assert.Empty(Shown("ui-button"));

        // After a fresh start from syncpoint 0, Button_Close leads to the same callback and the
        // same stop.
        q.Execute(0);
        Run(0.1f);
        Assert.True(Engine.Tap("Button_Close"));
        Run(0.1f);
        Assert.Equal(1, q.lastExecutedSyncpoint);
        Assert.False(player.isPlaying);
    }

    [Fact]
    public void TrackedTargetShowsItsContentAndALostOneHidesIt()
    {
        Program.BuildScene("Client");
        Run(0.05f);
        TrackableBehaviour target = GameObject.Find("ImageTarget").GetComponent<TrackableBehaviour>();
        // The content counts as shown when exactly one renderer line for ImageTargetContent is on
        // the screen.
        Func<bool> shown = () => Shown("renderer ImageTargetContent").Length == 1;
        // TRACKED and EXTENDED_TRACKED show the content, while NOT_FOUND and UNKNOWN hide it
        // again.
        target.SetStatus(TrackableBehaviour.Status.TRACKED);
        Assert.True(shown());
        target.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
        Assert.False(shown());
        target.SetStatus(TrackableBehaviour.Status.EXTENDED_TRACKED);
        Assert.True(shown());
        target.SetStatus(TrackableBehaviour.Status.UNKNOWN);
        Assert.False(shown());
    }

    [Fact]
    public void OperatorScreenListsSyncpointsAndTakesAnOscTarget()
    {
        // HOME points at a new empty folder, so the server finds nothing from other runs there.
        Environment.SetEnvironmentVariable("HOME", TempFolder());
        Engine.SceneName = "EventServer";
        Program.BuildScene("EventServer");
        Run(0.05f);
        NetworkController_ES es = GameObject.Find("NetworkManager").GetComponent<NetworkController_ES>();
        // Two empty syncpoints replace the server's cue list. BuildSyncpointList runs as a
        // coroutine, so frames must pass before its buttons appear.
        es.qlist = LoadSyncpoints("", "");
        es.StartCoroutine(es.BuildSyncpointList());
        Run(0.1f);
        // Only the text between the quotes of each button line is compared, in screen order.
        Assert.Equal(new[] { "Reload", "Create OSC Target", "Clear Virus", "open list" },
            Shown("gui button").Select(l => l.Substring(l.IndexOf('"')).Trim('"')));
        // With no host started, the box reads zero connections and zeros throughout.
        Assert.Single(Shown("gui box"), "gui box [10,5 100x30] \"0 conn(s) / 0 / 0\"");

        Engine.Tap("open list");
        Run(0.05f);
        // The open list has one button per syncpoint, written as its index and then its label.
        Assert.Contains("gui button [360,49 340x22] \"1 sp1\"", Shown("gui button"));

        Engine.Tap("Create OSC Target");
        Run(0.05f);
        Assert.Contains(Shown("gui label"), l => l.Contains("Enter OSC Target IP"));
        // The point 200,80 lies inside the text field drawn at 185,75 with a size of 200x20, so
        // the tap focuses it before typing.
        Engine.Tap(200, 80);
        Run(0.05f);
        Assert.True(Engine.Type("127.0.0.1"));
        Run(0.05f);
        Assert.Contains("gui textfield [185,75 200x20] \"127.0.0.1\"", Shown("gui textfield"));
        Assert.Equal(string.Empty, es.FileServerMessage);
        // Cancel closes the dialog along with its text field.
        Engine.Tap("Cancel");
        Run(0.05f);
        Assert.Empty(Shown("gui textfield"));
    }
}
