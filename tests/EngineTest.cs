// Test helper: a fresh engine for each test, its log recorded, and a QList built from a cue list
// the way the client builds it.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly List<string> log = new List<string>();

    protected EngineTest()
    {
        Engine.Reset();
        Engine.SceneName = "Client";
        Debug.Logged += Record;
    }

    private void Record(string line)
    {
        lock (log) log.Add(line);
    }

    public void Dispose()
    {
        Debug.Logged -= Record;
    }

    protected int Count(string text)
    {
        lock (log) return log.FindAll(l => l.Contains(text)).Count;
    }

    protected static QList Load(string json)
    {
        GameObject t = new GameObject();
        t.name = QList.NAME;
        QList qlist = t.AddComponent<QList>();
        qlist.Initialize(json);
        return qlist;
    }

    /// <summary>A cue list of one syncpoint per module list given.</summary>
    protected static QList LoadSyncpoints(params string[] moduleLists)
    {
        List<string> sps = new List<string>();
        for (int i = 0; i < moduleLists.Length; i++) sps.Add("{\"label\":\"sp" + i + "\",\"modules\":[" + moduleLists[i] + "]}");
        return Load("{\"syncpoints\":[" + string.Join(",", sps) + "]}");
    }

    /// <summary>Runs frames of 1/60 s until the seconds have passed on the engine clock.</summary>
    protected static void Run(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end) Engine.Frame(1f / 60f);
    }

    /// <summary>Runs frames in real time until the condition holds or the seconds pass.</summary>
    protected static bool WaitFor(Func<bool> condition, float seconds = 10f)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Engine.Frame(0.02f);
            System.Threading.Thread.Sleep(10);
        }
        return true;
    }

    protected static int FreePort()
    {
        System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    protected static string TempFolder()
    {
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cuelist-test-" + Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(dir);
        return dir;
    }
}
