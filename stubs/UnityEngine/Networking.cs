// Stand-in for the engine's UNet networking (UnityEngine.Networking) and its legacy Network and
// MasterServer API, which only answers: not connected, no hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine.Networking.Match;

namespace UnityEngine
{
    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0,
        RegistrationFailedGameType = 1,
        RegistrationFailedNoServer = 2,
        RegistrationSucceeded = 3
    }

    public enum NetworkDisconnection
    {
    }

    public static class Network
    {
        public static double time
        {
            get { return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; }
        }

        public static bool isClient
        {
            get { return false; }
        }

        public static object[] connections
        {
            get { return new object[0]; }
        }
    }

    public static class MasterServer
    {
        public static void ClearHostList()
        {
        }
    }
}

namespace UnityEngine.Networking
{
    public class MsgType
    {
        public const short Disconnect = 33;
        internal const short AddPlayer = 37;
        public const short Highest = 47;
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer)
        {
        }

        public virtual void Deserialize(NetworkReader reader)
        {
        }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        internal NetworkWriter()
        {
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public void Write(string value)
        {
            // A string is written as BinaryWriter writes it, with a 7-bit-encoded length before
            // the UTF-8 bytes. Unity's NetworkWriter writes a 16-bit byte count, so the engine's
            // reader cannot read this form. A null is sent as an empty string.
            writer.Write(value ?? string.Empty);
        }

        /// <summary>Seven bits a byte, low bits first; the top bit says that more follow.</summary>
        public void WritePackedUInt32(uint value)
        {
            // Unity's writer packs differently: the range of the first byte gives the length. For
            // example, 300 is written here as 0xAC 0x02, which differs from the engine's bytes.
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                writer.Write((byte)(value != 0 ? b | 0x80 : b));
            } while (value != 0);
        }

        internal byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        internal NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8);
        }

        public string ReadString()
        {
            return reader.ReadString();
        }

        public uint ReadPackedUInt32()
        {
            uint value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        internal NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    /// <summary>One end of a link: the host's own local connection (hostId -1), or loopback TCP
    /// framed as message type, length, payload.</summary>
    public class NetworkConnection
    {
        internal const short OwnerMsg = 4;
        public int hostId;
        public int connectionId;
        internal GameObject player;
        internal Action<short, byte[]> deliver;
        internal TcpClient socket;

        internal bool Send(short msgType, MessageBase msg)
        {
            NetworkWriter w = new NetworkWriter();
            msg.Serialize(w);
            if (deliver == null) return false;
            try
            {
                deliver(msgType, w.ToArray());
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("[network] send to connection " + connectionId + " failed: " + e.Message);
                return false;
            }
        }

        internal static NetworkConnection Over(TcpClient socket, int hostId)
        {
            NetworkConnection c = new NetworkConnection { hostId = hostId, socket = socket };
            NetworkStream stream = socket.GetStream();
            c.deliver = (type, payload) =>
            {
                byte[] frame = new byte[6 + payload.Length];
                BitConverter.GetBytes(type).CopyTo(frame, 0);
                BitConverter.GetBytes(payload.Length).CopyTo(frame, 2);
                payload.CopyTo(frame, 6);
                lock (c) stream.Write(frame, 0, frame.Length);
            };
            return c;
        }

        /// <summary>Reads frames on its own thread until the link closes, then calls closed.</summary>
        internal void Read(Action<short, byte[]> received, Action closed)
        {
            new Thread(() =>
            {
                try
                {
                    BinaryReader r = new BinaryReader(socket.GetStream());
                    while (true)
                    {
                        short type = r.ReadInt16();
                        received(type, r.ReadBytes(r.ReadInt32()));
                    }
                }
                catch (Exception)
                {
                }
                closed();
            }) { IsBackground = true }.Start();
        }

        internal void Close()
        {
            if (socket != null) socket.Close();
        }
    }

    internal class EmptyMessage : MessageBase
    {
    }

    /// <summary>Handlers by message type, and what the network threads hand to the engine's
    /// thread, run there in order.</summary>
    internal class Handlers
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly Queue<Action> inbox = new Queue<Action>();

        public void Clear()
        {
            handlers.Clear();
            lock (inbox) inbox.Clear();
        }

        public void Register(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void Post(Action action)
        {
            lock (inbox) inbox.Enqueue(action);
        }

        public void Post(NetworkConnection conn, short msgType, byte[] payload)
        {
            Post(() => Handle(conn, msgType, payload));
        }

        public void Handle(NetworkConnection conn, short msgType, byte[] payload)
        {
            NetworkMessageDelegate h;
            if (handlers.TryGetValue(msgType, out h)) h(new NetworkMessage { conn = conn, reader = new NetworkReader(payload) });
        }

        public void Dispatch()
        {
            while (true)
            {
                Action a;
                lock (inbox)
                {
                    if (inbox.Count == 0) return;
                    a = inbox.Dequeue();
                }
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    public static class NetworkServer
    {
        internal static readonly List<NetworkConnection> list = new List<NetworkConnection>();
        internal static readonly Handlers handlers = new Handlers();
        private static TcpListener listener;
        internal static MatchInfo match;

        public static bool active { get; internal set; }

        /// <summary>Indexed by connection id: the host's local connection at 0, a closed one null.</summary>
        public static List<NetworkConnection> connections
        {
            get { return list; }
        }

        public static bool Listen(MatchInfo matchInfo, int listenPort)
        {
            match = matchInfo;
            bool ok = Listen(listenPort);
            if (ok) NetworkMatch.Update(matchInfo.networkId, listenPort, 1);
            return ok;
        }

        /// <summary>Accepts clients on 127.0.0.1 at the port; a second call keeps the first.</summary>
        internal static bool Listen(int serverPort)
        {
            if (listener != null) return true;
            try
            {
                // Only the loopback address is bound, so other machines cannot connect. Unity's
                // NetworkServer.Listen accepts connections on all addresses. maxConnections is not
                // checked here.
                listener = new TcpListener(IPAddress.Loopback, serverPort);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("[network] cannot listen on port " + serverPort + ": " + e.Message);
                listener = null;
                return false;
            }
            active = true;
            Debug.Log("[network] server listening on 127.0.0.1:" + serverPort);
            TcpListener l = listener;
            new Thread(() =>
            {
                try
                {
                    while (true) Accepted(NetworkConnection.Over(l.AcceptTcpClient(), 0));
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        private static void Accepted(NetworkConnection conn)
        {
            handlers.Post(() =>
            {
                conn.connectionId = list.Count;
                list.Add(conn);
                SizeChanged();
                if (NetworkManager.singleton != null) NetworkManager.singleton.OnServerConnect(conn);
            });
            conn.Read((type, payload) =>
            {
                // A remote client's AddPlayer request calls OnServerAddPlayer with player
                // controller id 0, and its payload is not read. In Unity the client's AddPlayer
                // message carries its own controller id.
                if (type == MsgType.AddPlayer) handlers.Post(() => NetworkManager.singleton.OnServerAddPlayer(conn, 0));
                else handlers.Post(conn, type, payload);
            }, () => handlers.Post(() =>
            {
                Debug.Log("[network] connection " + conn.connectionId + " closed");
                if (conn.connectionId < list.Count && list[conn.connectionId] == conn) list[conn.connectionId] = null;
                if (conn.player != null) Object.Destroy(conn.player);
                SizeChanged();
            }));
        }

        private static void SizeChanged()
        {
            if (match != null) NetworkMatch.Update(match.networkId, 0, list.Count(c => c != null));
        }

        internal static void Shutdown()
        {
            if (listener != null) listener.Stop();
            listener = null;
            foreach (NetworkConnection c in list) if (c != null) c.Close();
            list.Clear();
            handlers.Clear();
            active = false;
            match = null;
        }

        public static bool SendToClient(int connectionId, short msgType, MessageBase msg)
        {
            if (connectionId < 0 || connectionId >= list.Count || list[connectionId] == null)
            {
                Debug.LogError("Failed to send message to connection ID '" + connectionId + "', not found in connection list");
                return false;
            }
            return list[connectionId].Send(msgType, msg);
        }

        public static bool SendToAll(short msgType, MessageBase msg)
        {
            bool ok = true;
            foreach (NetworkConnection c in list.ToArray())
            {
                if (c != null) ok &= c.Send(msgType, msg);
            }
            return ok;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers.Register(msgType, handler);
        }

        /// <summary>The player is the connection's; a remote client is told to make its own copy.</summary>
        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            conn.player = player;
            // Only the owning remote client hears of the player, through OwnerMsg, and it
            // instantiates its own copy of playerPrefab. Unity spawns the object on every ready
            // client and returns false for an object without a NetworkIdentity. Here there is no
            // such check, and the object is never synchronized.
            if (conn.hostId != -1) conn.Send(NetworkConnection.OwnerMsg, new EmptyMessage());
            return true;
        }
    }

    public class NetworkClient
    {
        internal readonly Handlers handlers = new Handlers();
        internal NetworkConnection toServer;

        internal bool isConnected
        {
            get { return toServer != null; }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers.Register(msgType, handler);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return toServer != null && toServer.Send(msgType, msg);
        }

        /// <summary>Connects on a network thread; the engine's thread then hears of it.</summary>
        internal void Connect(string address, int port, NetworkManager manager)
        {
            new Thread(() =>
            {
                TcpClient socket = new TcpClient();
                try
                {
                    socket.Connect(address, port);
                }
                catch (Exception e)
                {
                    handlers.Post(() => Debug.LogError("[network] cannot connect to " + address + ":" + port + ": " + e.Message));
                    return;
                }
                NetworkConnection conn = NetworkConnection.Over(socket, 0);
                handlers.Post(() =>
                {
                    toServer = conn;
                    Debug.Log("[network] connected to " + address + ":" + port);
                    manager.OnClientConnect(conn);
                });
                conn.Read((type, payload) =>
                {
                    if (type == NetworkConnection.OwnerMsg) handlers.Post(() => manager.SpawnOwnPlayer());
                    else handlers.Post(conn, type, payload);
                }, () => handlers.Post(() =>
                {
                    if (toServer != conn) return;
                    toServer = null;
                    Debug.Log("[network] disconnected from the server");
                    handlers.Handle(conn, MsgType.Disconnect, new byte[0]);
                }));
            }) { IsBackground = true }.Start();
        }
    }

    public static class ClientScene
    {
        /// <summary>
        /// Does nothing, unlike Unity, which records the prefab's asset id so clients can spawn it.
        /// </summary>
        public static void RegisterPrefab(GameObject prefab)
        {
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual void OnStartLocalPlayer()
        {
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public int maxConnections = 4;
        public GameObject playerPrefab;
        public NetworkClient client;
        public NetworkMatch matchMaker;

        internal static void Pump()
        {
            NetworkServer.handlers.Dispatch();
            if (singleton != null && singleton.client != null) singleton.client.handlers.Dispatch();
        }

        internal static void Reset()
        {
            if (singleton != null) singleton.StopClient();
            singleton = null;
            NetworkServer.Shutdown();
        }

        private void Awake()
        {
            singleton = this;
        }

        public int numPlayers
        {
            get { return NetworkServer.list.Count(c => c != null && c.player != null); }
        }

        public bool IsClientConnected()
        {
            return client != null && client.isConnected;
        }

        public void StartMatchMaker()
        {
            if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>();
        }

        public NetworkClient StartHost(MatchInfo info)
        {
            // The match info is not used. The host listens directly on networkPort, and the
            // match's stored port and size are not updated, where Unity would go through the
            // match's relay server.
            return StartHost();
        }

        /// <summary>A server with the host's own client on local connection 0.</summary>
        public NetworkClient StartHost()
        {
            if (!NetworkServer.Listen(networkPort)) return null;
            OnStartServer();
            NetworkConnection local = new NetworkConnection { hostId = -1, connectionId = 0 };
            NetworkConnection toServer = new NetworkConnection { hostId = -1, connectionId = 0 };
            client = new NetworkClient();
            NetworkClient c = client;
            local.deliver = (type, payload) => c.handlers.Post(toServer, type, payload);
            toServer.deliver = (type, payload) => NetworkServer.handlers.Post(local, type, payload);
            NetworkServer.list.Insert(0, local);
            OnStartClient(client);
            client.toServer = toServer;
            OnServerConnect(local);
            OnClientConnect(toServer);
            return client;
        }

        public NetworkClient StartClient(MatchInfo info)
        {
            networkAddress = info.address;
            networkPort = info.port;
            return StartClient();
        }

        /// <summary>Connects to networkAddress:networkPort, mapped by STANDIN_HOSTS like a URL's host.</summary>
        public NetworkClient StartClient()
        {
            client = new NetworkClient();
            OnStartClient(client);
            Uri mapped = WWW.Map("http://" + networkAddress + ":" + networkPort + "/");
            if (mapped == null) Debug.LogError("[network] cannot reach " + networkAddress + " (host not mapped by STANDIN_HOSTS)");
            else client.Connect(mapped.Host, mapped.Port, this);
            return client;
        }

        public void StopClient()
        {
            if (client == null || client.toServer == null) return;
            NetworkConnection conn = client.toServer;
            client.toServer = null;
            conn.Close();
        }

        internal void SpawnOwnPlayer()
        {
            GameObject player = (GameObject)Instantiate(playerPrefab);
            foreach (NetworkBehaviour b in player.GetComponentsInChildren<NetworkBehaviour>(true)) b.OnStartLocalPlayer();
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient(NetworkClient client)
        {
        }

        public virtual void OnServerConnect(NetworkConnection conn)
        {
        }

        /// <summary>The client is ready: it asks the server for its player.</summary>
        public virtual void OnClientConnect(NetworkConnection conn)
        {
            if (conn.hostId == -1) OnServerAddPlayer(NetworkServer.list[0], 0);
            else conn.Send(MsgType.AddPlayer, new EmptyMessage());
        }

        /// <summary>
        /// Does nothing by default. Unity's default instantiates playerPrefab and passes it to
        /// AddPlayerForConnection, so a subclass must do that itself here.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
        }
    }
}
