// The host program (the engine's player) for one scene: it builds the objects the scene holds,
// runs the engine loop in real time and turns lines on standard input into the host's input.
//   dotnet run --project example -- EventServer|LANServer|Client
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// Program is the only type here; Main drives the engine and Handle turns each command line into
/// engine calls.
/// </summary>
public static class Program
{
    /// <summary>
    /// Builds the scene and starts a reader thread. It then loops: it handles any queued command
    /// lines unless a wait is pending, advances the engine by the real time elapsed since the last
    /// frame, and sleeps. It returns 0 only through the quit command.
    /// </summary>
    public static int Main(string[] args)
    {
        // With no argument the server scene "EventServer" is built.
        string scene = args.Length > 0 ? args[0] : "EventServer";
        // If set, the value must have the form WIDTHxHEIGHT, e.g. "800x600"; the parts split at
        // 'x' are parsed as integers before the scene is built.
        string size = Environment.GetEnvironmentVariable("STANDIN_SCREEN");
        if (!string.IsNullOrEmpty(size))
        {
            string[] wh = size.Split('x');
            Screen.width = int.Parse(wh[0]);
            Screen.height = int.Parse(wh[1]);
        }
        Engine.SceneName = scene;
        BuildScene(scene);

        // Console.ReadLine blocks, so a background thread fills this queue and the main loop takes
        // lines with TryTake, which never blocks; frames keep running while no input arrives.
        BlockingCollection<string> input = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            // At end of input a "quit" is queued, so the loop ends the program instead of running
            // on with no way to stop it; IsBackground keeps this thread from holding the process
            // open.
            input.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        // last is the clock time of the previous frame, used for the frame delta; resumeAt is the
        // time before which no further command is taken.
        double last = 0, resumeAt = 0;
        while (true)
        {
            string line;
            // The clock test comes first so that, while waiting, TryTake is not called and no line
            // is removed and dropped. E.g. "wait 2" at 1.0 s sets resumeAt to 3.0, and later lines
            // stay queued while frames run until 3.0 s.
            while (clock.Elapsed.TotalSeconds >= resumeAt && input.TryTake(out line))
            {
                // At most two parts: the command word and the rest of the line as one argument, so
                // "type hello world" gives "type" and "hello world"; a blank line gives "", which
                // Handle ignores.
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                if (words[0] == "quit")
                {
                    Engine.Quit();
                    return 0;
                }
                // wait needs a number after it, read in invariant culture.
                if (words[0] == "wait") resumeAt = clock.Elapsed.TotalSeconds + Float(words[1]);
                else Handle(words[0], words.Length > 1 ? words[1] : string.Empty);
            }
            double now = clock.Elapsed.TotalSeconds;
            // The first frame measures from the start of the clock because last begins at 0.
            Engine.Frame((float)(now - last));
            last = now;
            // The 15 ms sleep keeps the loop below about 66 frames per second.
            Thread.Sleep(15);
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse with a dot whatever the system locale.
    /// </summary>
    private static float Float(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unknown commands print the list of known ones instead of failing.
    /// </summary>
    private static void Handle(string command, string rest)
    {
        switch (command)
        {
            case "screen":
                foreach (string line in Engine.DescribeScreen()) Console.WriteLine(line);
                break;
            case "tap":
                // Exactly two numbers tap at that point; anything else, e.g. "tap Button_Close" or
                // "tap 1 2 3", is tried as one label.
                string[] xy = rest.Split(' ');
                float x, y;
                if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) Engine.Tap(x, y);
                else if (!Engine.Tap(rest)) Console.WriteLine("nothing to tap: " + rest);
                break;
            case "type":
                if (!Engine.Type(rest)) Console.WriteLine("no keyboard or text field takes text");
                break;
            case "done":
            case "cancel":
                // done and cancel only set flags on the open keyboard.
                TouchScreenKeyboard k = TouchScreenKeyboard.current;
                if (k == null) Console.WriteLine("no keyboard");
                else if (command == "done") k.done = true;
                else k.wasCanceled = true;
                break;
            case "accel":
                string[] v = rest.Split(' ');
                // Needs three invariant-culture numbers separated by single spaces.
                Input.acceleration = new Vector3(Float(v[0]), Float(v[1]), Float(v[2]));
                break;
            case "track":
                string[] t = rest.Split(' ');
                // The target is found by object name, and its status name is parsed with
                // Enum.Parse, which matches case-sensitively here.
                GameObject target = GameObject.Find(t[0]);
                TrackableBehaviour tb = target == null ? null : target.GetComponent<TrackableBehaviour>();
                if (tb == null) Console.WriteLine("no trackable " + t[0]);
                else tb.SetStatus((TrackableBehaviour.Status)Enum.Parse(typeof(TrackableBehaviour.Status), t[1]));
                break;
            case "videoend":
                // Every VideoPlayer that is playing is told its video ended.
                foreach (UnityEngine.Video.VideoPlayer p in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Video.VideoPlayer)))
                    if (p.isPlaying) p.EndVideo();
                break;
            case "":
                break;
            default:
                Console.WriteLine("commands: screen, tap X Y, tap LABEL, type TEXT, done, cancel, accel X Y Z, "
                    + "track TARGET STATUS, videoend, wait SECONDS, quit");
                break;
        }
    }

    /// <summary>The objects the scene holds, as the engine's scene file would make them.</summary>
    public static void BuildScene(string scene)
    {
        // Both scenes share this object, its network manager with the player prefab loaded from
        // Resources, and PersistentBehaviour.
        GameObject nm = new GameObject("NetworkManager");
        MyNetworkManager manager = nm.AddComponent<MyNetworkManager>();
        manager.playerPrefab = Resources.Load("Prefabs/PlayerEntity") as GameObject;
        nm.AddComponent<PersistentBehaviour>();

        // Both scenes run the cue list, so both hold the camera and the video controls it uses.
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        // Each button object gets its Image and Button disabled, so none shows until something
        // enables it.
        foreach (string name in new[] { "Button_Close", "Button_PFS", "Button_PS" })
        {
            GameObject b = new GameObject(name);
            b.transform.SetParent(canvas.transform);
            b.AddComponent<Image>().enabled = false;
            b.AddComponent<UnityEngine.UI.Button>().enabled = false;
        }
        // Server scene names stop here with the server controller; any other name builds the
        // client.
        if (scene == "EventServer" || scene == "LANServer")
        {
            nm.AddComponent<NetworkController_ES>();
            return;
        }
        nm.AddComponent<NetworkController_Client>();

        // Only the client gets the title text, the AR camera and the image target with its child
        // content object.
        GameObject title = new GameObject("ChooseEvt_Txt");
        title.transform.SetParent(canvas.transform);
        title.AddComponent<Text>().text = "Choose your event";

        GameObject arCamera = new GameObject("ARCamera");
        arCamera.AddComponent<VuforiaBehaviour>();
        arCamera.AddComponent<ARCameraLoader>();
        GameObject target = new GameObject("ImageTarget");
        target.AddComponent<TrackableBehaviour>();
        target.AddComponent<DefaultTrackableEventHandler>();
        GameObject content = new GameObject("ImageTargetContent");
        content.transform.SetParent(target.transform);
        content.AddComponent<MeshRenderer>();
    }
}
