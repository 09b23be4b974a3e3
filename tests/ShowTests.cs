/*
 * Runs the event server as a child dotnet process, driven through its standard input and output,
 * while this process builds the client scene and acts as the phone. Both reach the same local HTTP
 * server through a host mapping held in environment variables. The child inherits those variables
 * because they are set before its environment is taken from this process. The test walks one
 * session in order: list the events, fail to join one, join the other, follow two cues, reload,
 * then stop the server and see the client run its last syncpoint.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using UnityEngine;
using Xunit;

// The whole show: the event server as its own process, this process as a phone client, both
// fetching from the local web server stand-in and meeting through the matchmaker stand-in.
public class ShowTests : EngineTest
{
    [Fact]
    public void ClientJoinsTheEventServerFollowsItsCuesAndReloadAndRunsSyncpoint3WhenItStops()
    {
        string web = TempFolder(), home = TempFolder();
        File.WriteAllBytes(Path.Combine(web, "ev.png"), WebTests.Png(640, 360));
        File.WriteAllBytes(Path.Combine(web, "gone.png"), WebTests.Png(640, 360));
        File.WriteAllBytes(Path.Combine(web, "later.png"), WebTests.Png(640, 360));
        // Syncpoints 0 and 3 each store a different value under seen, 1 shows a red plane, and 2
        // does nothing, so the datastore and the plane show which cue the client last ran.
        File.WriteAllText(Path.Combine(web, "show.json"), "{\"syncpoints\":[" +
            "{\"label\":\"intro\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"seen\",\"datastoreValue\":\"intro\"}}]}," +
            "{\"label\":\"red\",\"modules\":[{\"type\":\"Plane\",\"id\":\"red\",\"label\":\"RedPlane\",\"params\":{\"color\":[false,1,0,0,1]}}]}," +
            "{\"label\":\"two\",\"modules\":[]}," +
            "{\"label\":\"bye\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"seen\",\"datastoreValue\":\"bye\"}}]}]}");
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        // The child reads this from the Desktop under the HOME set below; Ev is also the first
        // entry of the events list the client later shows.
        File.WriteAllText(Path.Combine(home, "Desktop", "es_config.txt"), "Ev|||http://events.example/show.json");
        int port = FreePort();
        HttpListener listener = WebServer.Serve(web, port);
        // Set on this process, so the child and the in-process client share one mapping and one
        // matchmaker folder.
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "events.example=127.0.0.1:" + port);
        Environment.SetEnvironmentVariable("STANDIN_MATCHMAKER", TempFolder());

        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " EventServer")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.Environment["HOME"] = home;
        List<string> serverLog = new List<string>();
        using (Process server = Process.Start(start))
        {
            // Output lines arrive on another thread, so every read and write of the log takes the
            // lock.
            server.OutputDataReceived += (s, e) => { lock (serverLog) serverLog.Add(e.Data); };
            server.BeginOutputReadLine();
            Func<string, bool> serverSaid = text => { lock (serverLog) return serverLog.Exists(l => l != null && l.Contains(text)); };
            try
            {
                Assert.True(WaitFor(() => serverSaid("listening on 127.0.0.1:25000"), 20));

                // The events list is asked for again after a failed request.
                Program.BuildScene("Client");
                // The client runs for half a second before events.txt exists, so its first fetch
                // of the list fails and the list appears only through a retry.
                WaitFor(() => false, 0.5f);
                File.WriteAllText(Path.Combine(web, "events.txt"),
                    "Ev|||http://events.example/show.json|||http://events.example/ev.png" + Environment.NewLine +
                    "Gone|||http://events.example/show.json|||http://events.example/gone.png" + Environment.NewLine +
                    "Later|||http://events.example/show.json|||http://events.example/later.png" + Environment.NewLine);
                NetworkController_Client nc = GameObject.Find("NetworkManager").GetComponent<NetworkController_Client>();
                // 576x324 keeps the shape of the 640x360 images at nine tenths of their size.
                Assert.True(WaitFor(() => Array.Exists(Engine.DescribeScreen(), l => l.Contains("gone.png 576x324"))));
                // Three images, each centred in its third of the screen.
                Assert.True(WaitFor(() => Array.Exists(Engine.DescribeScreen(), l => l.Contains("[72,913.2 576x324]"))));

                Assert.True(Engine.Tap("gone.png"));
                Assert.True(WaitFor(() => Array.Exists(Engine.DescribeScreen(), l => l.Contains("\"NO SERVER AVAILABLE\""))));

                Assert.True(Engine.Tap("ev.png"));
                Assert.True(WaitFor(() => nc.qlist != null && (string)nc.qlist.ServiceManager.Datastore.Get("seen") == "intro"));
                Assert.True(GameObject.Find("Gone_serverNotFound") == null);
                // Each poll that misses the text sends screen, so the server prints its screen
                // again; Send returns false, so it never ends the wait itself.
                Assert.True(WaitFor(() => serverSaid("2 conn(s)") || Send(server, "screen")));

                Send(server, "tap open list");
                Assert.True(WaitFor(() => serverSaid("\"1 red\"") || Send(server, "screen")));
                Send(server, "tap 1 red");
                Assert.True(WaitFor(() => nc.qlist.lastExecutedSyncpoint == 1 && Array.Exists(Engine.DescribeScreen(), l => l.StartsWith("renderer RedPlane"))));

                // Kept to prove that Reload replaces the cue list object rather than rewinding it.
                QList before = nc.qlist;
                Send(server, "tap Reload");
                Assert.True(WaitFor(() => nc.qlist != before && nc.qlist.IsLoaded && nc.qlist.lastExecutedSyncpoint == 0));
                Assert.True(WaitFor(() => !Array.Exists(Engine.DescribeScreen(), l => l.StartsWith("renderer RedPlane"))));

                Send(server, "quit");
                // The server gets ten seconds to exit; once it has stopped, the client runs its
                // last syncpoint, which stores bye.
                Assert.True(server.WaitForExit(10000));
                Assert.True(WaitFor(() => (string)nc.qlist.ServiceManager.Datastore.Get("seen") == "bye"));
                Assert.Equal(3, nc.qlist.lastExecutedSyncpoint);
            }
            finally
            {
                // Kills the child after any failed assertion, so no server outlives the test.
                if (!server.HasExited) server.Kill();
                listener.Stop();
            }
        }
    }

    /// <summary>
    /// Writes one command line to the child and returns false, so it can follow || inside a WaitFor
    /// condition.
    /// </summary>
    private static bool Send(Process p, string command)
    {
        p.StandardInput.WriteLine(command);
        p.StandardInput.Flush();
        return false;
    }
}
