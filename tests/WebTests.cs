/*
 * Serves a temp folder over a local HttpListener and maps two host names to it through an
 * environment variable, so the event server and client scenes download real HTTP responses. Each
 * test writes the files it needs, builds a scene or a cue list, waits for the downloads, then
 * checks the log, the screen description and the resulting objects. A failed download must not
 * stop the program: a missing cue list is logged and left unbuilt, and a missing sound leaves its
 * module without a clip.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The programs' downloads, through WWW and the local stand-in of the outside web servers.
public class WebTests : EngineTest
{
    /// <summary>
    /// Each test instance gets a new folder and listener, and Dispose stops the listener.
    /// </summary>
    private readonly string folder = TempFolder();
    private readonly HttpListener web;

    public WebTests()
    {
        int port = FreePort();
        web = WebServer.Serve(folder, port);
        Environment.SetEnvironmentVariable("STANDIN_HOSTS", "events.example=127.0.0.1:" + port + ",fileserver.example=127.0.0.1:" + port);
        // An empty home folder, so no es_config.txt exists where the event server looks.
        Environment.SetEnvironmentVariable("HOME", TempFolder());
        File.WriteAllBytes(Path.Combine(folder, "img.png"), Png(40, 20));
    }

    public new void Dispose()
    {
        web.Stop();
        base.Dispose();
    }

    /// <summary>A PNG header is all WWW reads of an image: its size.</summary>
    public static byte[] Png(int w, int h)
    {
        byte[] b = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
        // Width and height go in as big-endian 16-bit values at offsets 18 and 22, so Png(40, 20)
        // sets b[19] = 40 and b[23] = 20; only the low 16 bits of each are kept.
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h;
        return b;
    }

    [Fact]
    public void ResetLoadsTheNamedCueListOnARunningServerAndCuesItsLastSyncpoint()
    {
        Directory.CreateDirectory(Path.Combine(folder, "laitconn", "serverConfigs"));
        // The server config that reset names, pointing at the cue list below.
        File.WriteAllText(Path.Combine(folder, "laitconn", "serverConfigs", "night.json"), "{\"qListUrl\":\"http://events.example/night.json\"}");
        File.WriteAllText(Path.Combine(folder, "laitconn", "night.json"),
            "{\"syncpoints\":[{\"label\":\"a\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"night\",\"datastoreValue\":\"on\"}}]}]}");
        Engine.SceneName = "EventServer";
        Program.BuildScene("EventServer");
        Run(0.1f);
        // With the empty home folder the server finds no config and logs a line naming that file.
        Assert.True(Count("es_config.txt") > 0);
        NetworkManager.singleton.networkPort = FreePort();
        NetworkManager.singleton.StartHost();
        NetworkController_ES es = GameObject.Find("NetworkManager").GetComponent<NetworkController_ES>();
        // A foreign object that reset must destroy, unlike the NetworkManager.
        GameObject stray = new GameObject("stray");
        // A missing cue list logs one failure and builds nothing.
        es.StartCoroutine(es.getQList("http://events.example/none.json"));
        Assert.True(WaitFor(() => Count("Cue list download failed") == 1));
        Assert.False(es.weHaveBuiltQList);

        // reset reads night.json from the server configs, loads the cue list it names and cues its
        // last syncpoint, here the only one.
        es.reset("night.json");
        Assert.True(WaitFor(() => es.weHaveBuiltQList));
        Assert.Equal("http://events.example/night.json", es.qListUrl);
        Assert.True(WaitFor(() => (string)es.qlist.ServiceManager.Datastore.Get("night") == "on"));
        Assert.True(stray == null);
        Assert.NotNull(GameObject.Find("NetworkManager"));
        // One syncpoint gives one entry in the content list.
        Assert.True(WaitFor(() => es.content_list != null && es.content_list.Length == 1));

        es.clearQList();
        Assert.True(es.qlist.syncpoints[0].modules[0].gameObject.activeSelf);
    }

    [Fact]
    public void ClientCueListAndWebAssetsLoadAndFailedDownloadsAreSurvived()
    {
        // The sound URL answers 404, while the button image exists at 40x20.
        File.WriteAllText(Path.Combine(folder, "show.json"), "{\"syncpoints\":[{\"label\":\"a\",\"modules\":[" +
            "{\"type\":\"AudioPlay\",\"id\":\"au\",\"params\":{\"Volume\":0.5},\"webAssets\":[{\"name\":\"s\",\"url\":\"http://events.example/nosound.wav\"}]}," +
            "{\"type\":\"Button\",\"id\":\"bt\",\"params\":{\"datastoreKey\":\"k\",\"buttons\":[{\"label\":\"one\",\"value\":\"1\",\"positions\":[]}]}," +
            "\"webAssets\":[{\"name\":\"0\",\"url\":\"http://events.example/img.png\"}]}]}]}");
        Program.BuildScene("Client");
        NetworkController_Client nc = GameObject.Find("NetworkManager").GetComponent<NetworkController_Client>();

        nc.StartCoroutine(nc.getQList("http://events.example/none.json"));
        Assert.True(WaitFor(() => Count("cannot read the cue list") == 1));
        Assert.False(nc.qlist.IsLoaded);
        // The failed cue list still exists but is unloaded; destroying it lets the wait below see
        // the new one, since a destroyed Unity object compares equal to null.
        UnityEngine.Object.DestroyImmediate(nc.qlist.gameObject);

        nc.StartCoroutine(nc.getQList("http://events.example/show.json"));
        // The cue list loads despite the missing sound, and exactly one clip error is logged.
        Assert.True(WaitFor(() => nc.qlist != null && nc.qlist.IsLoaded && Count("ERROR Setting Clip in AudioPlay") == 1));
        Assert.Contains("404", string.Join("\n", log.ToArray()));
        Assert.True(WaitFor(() => Array.Exists(Engine.DescribeScreen(), l => l.StartsWith("gui image-button") && l.Contains("40x20"))));
        Module au = nc.qlist.GetModuleByID("au");
        Assert.Null(au.GetComponent<AudioSource>().clip);
        // The module keeps the failed URL in its asset.
        Assert.Equal("http://events.example/nosound.wav", ((WebAsset)au.GetNestedProperty("Url")).Url);
    }

    [Fact]
    public void AudioPlaysItsDownloadedClipWithItsSettingsAndStopsWhenHidden()
    {
        // Each file holds only RIFF, which is enough for a clip to be made from each download.
        File.WriteAllText(Path.Combine(folder, "a.wav"), "RIFF");
        File.WriteAllText(Path.Combine(folder, "b.wav"), "RIFF");
        // One syncpoint holds the three audio modules, and an empty second one is there to move
        // to.
        QList q = LoadSyncpoints(
            "{\"type\":\"AudioPlay\",\"id\":\"ap\",\"label\":\"song\",\"loop\":true,\"params\":{\"Volume\":0.6,\"HiPass\":{\"CutoffFrequency\":300,\"Resonance\":2}}," +
            "\"webAssets\":[{\"name\":\"a\",\"url\":\"http://events.example/a.wav\"}]}," +
            "{\"type\":\"AudioPlay\",\"id\":\"plain\",\"label\":\"plain\",\"params\":{\"Volume\":0.5},\"webAssets\":[{\"name\":\"b\",\"url\":\"http://events.example/b.wav\"}]}," +
            "{\"type\":\"RandomAudio\",\"id\":\"ra\",\"label\":\"any\",\"params\":{\"Volume\":1},\"webAssets\":[" +
            "{\"name\":\"a\",\"url\":\"http://events.example/a.wav\"},{\"name\":\"b\",\"url\":\"http://events.example/b.wav\"}]}", "");
        AudioSource song = q.GetModuleByID("ap").GetComponent<AudioSource>(), any = q.GetModuleByID("ra").GetComponent<AudioSource>();
        Assert.True(WaitFor(() => song.clip != null && any.clip != null && q.GetModuleByID("plain").GetComponent<AudioSource>().clip != null));
        // RandomAudio's clip is named after whichever of its two URLs it picked.
        Assert.Contains(any.clip.name, new[] { "http://events.example/a.wav", "http://events.example/b.wav" });

        q.Execute(0);
        Run(0.1f);
        Assert.Equal(1, Count("[audio] song plays http://events.example/a.wav at volume 0.6, looping, high-pass 300 Hz Q 2, low-pass 22000 Hz Q 1"));
        // Without filter parameters, the plain module logs high-pass 20 Hz and low-pass 22000 Hz,
        // each at Q 1.
        Assert.Equal(1, Count("[audio] plain plays http://events.example/b.wav at volume 0.5, high-pass 20 Hz Q 1, low-pass 22000 Hz Q 1"));
        Assert.True(any.isPlaying);

        // Moving to the empty syncpoint hides the modules, which stops the song.
        q.Execute(1);
        Run(0.1f);
        Assert.False(song.isPlaying);
        Assert.Equal(1, Count("[audio] song stops"));
    }
}
