/*
 * Runs the event server or the phone client against RawPeer connections on loopback, which send
 * and read raw network messages. StartServer builds the EventServer scene in a fresh HOME, loads
 * CueList, starts a host on a free port and adds two raw peers as players. The server tests then
 * cue syncpoints from the operator screen or the server's methods and count what each peer
 * receives. The client test reverses the roles: a TcpListener stands in for the server, and a
 * RawPeer on the accepted socket feeds the client and reads what it relays. Waits use WaitFor,
 * because messages arrive in real time while Run only advances the engine clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The event server and the phone client over the network, each against a raw peer.
public class NetworkTests : EngineTest
{
    /// <summary>
    /// Four syncpoints: 0 writes seen=intro, 1 holds a one-target Virus, 2 holds a Button whose
    /// value is relayed under rawRecoVector_1, and 3 writes seen=bye.
    /// </summary>
    private const string CueList = "{\"syncpoints\":[" +
        "{\"label\":\"intro\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"seen\",\"datastoreValue\":\"intro\"}}]}," +
        "{\"label\":\"viral\",\"modules\":[{\"type\":\"Virus\",\"params\":{\"NumberOfTargets\":1}}]}," +
        "{\"label\":\"vote\",\"modules\":[{\"type\":\"Button\",\"params\":{\"datastoreKey\":\"rawRecoVector_1\",\"shouldReflect\":true," +
        "\"buttons\":[{\"label\":\"left\",\"value\":\"[1,0,1]\",\"positions\":[]}]}}]}," +
        "{\"label\":\"bye\",\"modules\":[{\"type\":\"DatastorePut\",\"params\":{\"datastoreKey\":\"seen\",\"datastoreValue\":\"bye\"}}]}]}";

    [Fact]
    public void ImageCoordinatesAreScaledPerAxisInInputOrder()
    {
        // Dividing x and y by z gives x values of 1, -1 and 0 and y values of 0.5, 1 and 3.
        // Scaling each axis between its smallest and largest value gives 1, 0, 0.5 and 0, 0.2, 1.
        List<Vector2> c = ImageProjectionUtilities.getImageCoords(new[] { new Vector3(2, 1, 2), new Vector3(-1, 1, 1), new Vector3(0, 3, 1) });
        Assert.Equal(new[] { 1f, 0f, 0.5f }, c.Select(v => v.x));
        Assert.Equal(new[] { 0f, 0.2f, 1f }, c.Select(v => (float)Math.Round(v.y, 3)));
        // A single point has no spread on either axis, so it lands at 0.5, 0.5.
        Vector2 lone = ImageProjectionUtilities.getImageCoords(new[] { new Vector3(4, 5, 2) })[0];
        Assert.Equal(0.5f, lone.x);
        Assert.Equal(0.5f, lone.y);
    }

    private NetworkController_ES StartServer(out RawPeer one, out RawPeer two)
    {
        // Uses a fresh HOME folder and the EventServer scene, with CueList in place of the
        // server's own list.
        Environment.SetEnvironmentVariable("HOME", TempFolder());
        Engine.SceneName = "EventServer";
        Program.BuildScene("EventServer");
        Run(0.1f);
        NetworkController_ES es = GameObject.Find("NetworkManager").GetComponent<NetworkController_ES>();
        es.qlist = Load(CueList);
        es.StartCoroutine(es.BuildSyncpointList());
        // The host counts as one connection and one player itself. The connection count therefore
        // reaches 2 and then 3 as the peers connect, and numPlayers reaches 3 once both peers send
        // AddPlayer.
        NetworkManager.singleton.networkPort = FreePort();
        NetworkManager.singleton.StartHost();
        one = RawPeer.Connect(NetworkManager.singleton.networkPort);
        Assert.True(WaitFor(() => NetworkServer.connections.Count == 2));
        two = RawPeer.Connect(NetworkManager.singleton.networkPort);
        Assert.True(WaitFor(() => NetworkServer.connections.Count == 3));
        one.Send(MsgType.AddPlayer, new EmptyMsg());
        two.Send(MsgType.AddPlayer, new EmptyMsg());
        Assert.True(WaitFor(() => NetworkManager.singleton.numPlayers == 3));
        Run(0.1f);
        return es;
    }

    [Fact]
    public void OperatorCuesEveryClientAndViralSyncpointsNeverRepeatUntilClearVirus()
    {
        RawPeer one, two;
        NetworkController_ES es = StartServer(out one, out two);
        using (one)
        using (two)
        {
            // Once both peers are players, the box shows all three connections.
            Assert.Contains(Engine.DescribeScreen(), l => l.Contains("\"3 conn(s) / 3 / 3\""));

            Assert.True(Engine.Tap("open list"));
            Run(0.05f);
            // Cueing intro from the list sends it to each peer once and also runs it on the
            // server's own cue list.
            Assert.True(Engine.Tap("0 intro"));
            Assert.True(WaitFor(() => one.Count(MyMsgType.SyncpointReceive) == 1 && two.Count(MyMsgType.SyncpointReceive) == 1));
            Assert.True(WaitFor(() => (string)es.qlist.ServiceManager.Datastore.Get("seen") == "intro"));

            // Counts the messages for syncpoint 1 across both peers.
            Func<int> viral = () => one.Got<SyncPointMessage>(MyMsgType.SyncpointReceive).Count(m => m.syncpoint == 1)
                + two.Got<SyncPointMessage>(MyMsgType.SyncpointReceive).Count(m => m.syncpoint == 1);
            Engine.Tap("open list");
            Run(0.05f);
            // The viral syncpoint has one target, so it reaches just one peer.
            Engine.Tap("1 viral");
            Assert.True(WaitFor(() => viral() == 1));
            // Sending again reaches the other peer rather than the first one a second time, as
            // peer one's count of 1 shows.
            es.SendAViralSyncpoint(1);
            Assert.True(WaitFor(() => viral() == 2));
            Assert.Equal(1, one.Got<SyncPointMessage>(MyMsgType.SyncpointReceive).Count(m => m.syncpoint == 1));
            // With both peers already reached, a third send delivers nothing.
            es.SendAViralSyncpoint(1);
            Run(0.3f);
            Assert.Equal(2, viral());

            // Clear Virus forgets who has had the syncpoint, so the next send reaches a peer
            // again.
            Assert.True(Engine.Tap("Clear Virus"));
            Run(0.05f);
            es.SendAViralSyncpoint(1);
            Assert.True(WaitFor(() => viral() == 3));

            // Cueing syncpoint 3 for client 2 reaches peer two only.
            es.CueSyncpointOnSpecificClient(3, 2);
            Assert.True(WaitFor(() => two.Got<SyncPointMessage>(MyMsgType.SyncpointReceive).Any(m => m.syncpoint == 3)));
            Assert.DoesNotContain(one.Got<SyncPointMessage>(MyMsgType.SyncpointReceive), m => m.syncpoint == 3);
        }
    }

    [Fact]
    public void RelayedValuesAreRecordedSharedAndProjected()
    {
        RawPeer one, two;
        NetworkController_ES es = StartServer(out one, out two);
        using (one)
        using (two)
        {
            // Each peer relays its own rawRecoVector_1. The server keeps the values per client, 1
            // and 2, relays every put to every peer including the sender, and starts an image
            // projection.
            one.Send(PlayerNetworkEntity.CmdDatastoreRelayMsg, new DataStorePutMessage { dsKey = "rawRecoVector_1", dsValue = "{1,0,1}" });
            two.Send(PlayerNetworkEntity.CmdDatastoreRelayMsg, new DataStorePutMessage { dsKey = "rawRecoVector_1", dsValue = "{-1,0,1}" });
            Assert.True(WaitFor(() => one.Count(MyMsgType.DataStorePut) == 2));
            Assert.Equal("{1,0,1}", es.clientValues[1]["rawRecoVector_1"]);
            Assert.Equal("{-1,0,1}", es.clientValues[2]["rawRecoVector_1"]);
            Assert.True(es.CALCULATING_IMAGE_PROJECTION);

            // 7.5 s of engine time lets the projection finish. Each peer then gets one NormVector,
            // and the flag clears.
            Run(7.5f);
            Assert.True(WaitFor(() => one.Count(MyMsgType.NormVector) == 1 && two.Count(MyMsgType.NormVector) == 1));
            Assert.False(es.CALCULATING_IMAGE_PROJECTION);
            // The vectors {1,0,1} and {-1,0,1} give x values of 1 and -1 after dividing by z,
            // which scale to 1 and 0. Their y values are equal, so both land at 0.5. As whole
            // numbers out of 100 these become 100, 50 for peer one and 0, 50 for peer two.
            Assert.Equal(new[] { "100", "50" }, one.Got<DataStorePutMessage>(MyMsgType.DataStorePut).Where(m => m.dsKey.StartsWith("normalizedVectorInt")).Select(m => m.dsValue));
            Assert.Equal(new[] { "0", "50" }, two.Got<DataStorePutMessage>(MyMsgType.DataStorePut).Where(m => m.dsKey.StartsWith("normalizedVectorInt")).Select(m => m.dsValue));
            Assert.Equal(0.5f, SimpleJSON.JSON.Parse(one.Got<NormVectorMessage>(MyMsgType.NormVector)[0].normVector)[1].AsFloat);
        }
    }

    [Fact]
    public void AClientWithOtherValuesButNoVectorIsLeftOutOfTheProjection()
    {
        RawPeer one, two;
        NetworkController_ES es = StartServer(out one, out two);
        using (one)
        using (two)
        {
            // Peer one relays only a vote, which still reaches peer two and gives the server a
            // value for peer one.
            one.Send(PlayerNetworkEntity.CmdDatastoreRelayMsg, new DataStorePutMessage { dsKey = "vote", dsValue = "yes" });
            Assert.True(WaitFor(() => two.Count(MyMsgType.DataStorePut) == 1));
            // Peer two's vector is relayed back to it as its second put.
            two.Send(PlayerNetworkEntity.CmdDatastoreRelayMsg, new DataStorePutMessage { dsKey = "rawRecoVector_1", dsValue = "{1,0,1}" });
            Assert.True(WaitFor(() => two.Count(MyMsgType.DataStorePut) == 2));

            Run(7.5f);
            Assert.True(WaitFor(() => two.Count(MyMsgType.NormVector) == 1));
            Assert.False(es.CALCULATING_IMAGE_PROJECTION);
            // Peer one has no rawRecoVector value, so it gets no NormVector.
            Assert.Equal(0, one.Count(MyMsgType.NormVector));
        }
    }

    [Fact]
    public void ClientRunsWhatTheServerSendsRelaysItsButtonAndRunsSyncpoint3OnDisconnect()
    {
        // The listener stands in for the server, and the client connects to its port on loopback.
        TcpListener fake = new TcpListener(IPAddress.Loopback, 0);
        fake.Start();
        Program.BuildScene("Client");
        QList q = Load(CueList);
        NetworkManager.singleton.networkAddress = "127.0.0.1";
        NetworkManager.singleton.networkPort = ((IPEndPoint)fake.LocalEndpoint).Port;
        NetworkManager.singleton.StartClient();
        System.Threading.Tasks.Task<TcpClient> accepted = fake.AcceptTcpClientAsync();
        Assert.True(WaitFor(() => accepted.IsCompleted));
        using (RawPeer server = new RawPeer(accepted.Result))
        {
            Assert.True(WaitFor(() => server.Count(MsgType.AddPlayer) == 1));
            // Once the client has asked for a player, this reply leads to a PlayerEntity object
            // appearing.
            server.Send(4, new EmptyMsg());
            Assert.True(WaitFor(() => GameObject.Find("PlayerEntity") != null));

            // Sends a datastore put, a normalised vector given as strings, and a cue for syncpoint
            // 2, vote.
            server.Send(MyMsgType.DataStorePut, new DataStorePutMessage { dsKey = "k", dsValue = "v" });
            server.Send(MyMsgType.NormVector, new NormVectorMessage { normVector = "[ \"0.25\", \"0.5\" ]" });
            server.Send(MyMsgType.SyncpointReceive, new SyncPointMessage { syncpoint = 2 });
            Assert.True(WaitFor(() => q.lastExecutedSyncpoint == 2));
            DatastoreService ds = q.ServiceManager.Datastore;
            Assert.Equal("v", (string)ds.Get("k"));
            // The vector's entries are stored as numbers under normalizedVector_x and
            // normalizedVector_y_comp.
            Assert.Equal(0.25f, ds.Get("normalizedVector_x").AsFloat);
            Assert.Equal(0.5f, ds.Get("normalizedVector_y_comp").AsFloat);

            Run(0.1f);
            // Tapping left relays the button's value to the server under its datastoreKey.
            Assert.True(Engine.Tap("left"));
            Assert.True(WaitFor(() => server.Count(PlayerNetworkEntity.CmdDatastoreRelayMsg) == 1));
            DataStorePutMessage relayed = server.Got<DataStorePutMessage>(PlayerNetworkEntity.CmdDatastoreRelayMsg)[0];
            Assert.Equal("rawRecoVector_1", relayed.dsKey);
            Assert.Equal("[1,0,1]", relayed.dsValue);
        }
        // Closing the peer and stopping the listener drops the connection, after which the client
        // runs syncpoint 3, bye.
        fake.Stop();
        Assert.True(WaitFor(() => q.lastExecutedSyncpoint == 3));
        Run(0.1f);
        Assert.Equal("bye", (string)q.ServiceManager.Datastore.Get("seen"));
    }
}
