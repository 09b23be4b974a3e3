// Stand-in for the engine's UNet networking (UnityEngine.Networking) and its legacy Network and
// MasterServer API, which only answers: not connected, no hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking.Match;

namespace UnityEngine
{
    public enum MasterServerEvent
    {
        RegistrationFailedGameName = 0,
        RegistrationFailedGameType = 1,
        RegistrationFailedNoServer = 2,
        RegistrationSucceeded = 3,
        HostListReceived = 4
    }

    public enum NetworkDisconnection
    {
        LostConnection = 20,
        Disconnected = 19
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
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short AddPlayer = 37;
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

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream, Encoding.UTF8);
        }

        public void Write(string value)
        {
            writer.Write(value ?? string.Empty);
        }

        /// <summary>Seven bits a byte, low bits first; the top bit says that more follow.</summary>
        public void WritePackedUInt32(uint value)
        {
            do
            {
                byte b = (byte)(value & 0x7F);
                value >>= 7;
                writer.Write((byte)(value != 0 ? b | 0x80 : b));
            } while (value != 0);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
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
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    /// <summary>One end of a link; the host's own local connection has hostId -1.</summary>
    public class NetworkConnection
    {
        public int hostId;
        public int connectionId;
        internal GameObject player;
        internal Action<short, byte[]> deliver;

        public bool Send(short msgType, MessageBase msg)
        {
            NetworkWriter w = new NetworkWriter();
            msg.Serialize(w);
            if (deliver == null) return false;
            deliver(msgType, w.ToArray());
            return true;
        }
    }

    internal class Handlers
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly Queue<NetworkMessage> inbox = new Queue<NetworkMessage>();

        public void Clear()
        {
            handlers.Clear();
            lock (inbox) inbox.Clear();
        }

        public void Register(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void Post(NetworkConnection conn, short msgType, byte[] payload)
        {
            lock (inbox) inbox.Enqueue(new NetworkMessage { msgType = msgType, conn = conn, reader = new NetworkReader(payload) });
        }

        /// <summary>Runs the queued messages on the engine's thread.</summary>
        public void Dispatch()
        {
            while (true)
            {
                NetworkMessage m;
                lock (inbox)
                {
                    if (inbox.Count == 0) return;
                    m = inbox.Dequeue();
                }
                NetworkMessageDelegate h;
                if (handlers.TryGetValue(m.msgType, out h)) h(m);
            }
        }
    }

    public static class NetworkServer
    {
        internal static readonly List<NetworkConnection> list = new List<NetworkConnection>();
        internal static readonly Handlers handlers = new Handlers();
        public static bool active { get; internal set; }

        /// <summary>Indexed by connection id; the host's local connection is at 0.</summary>
        public static List<NetworkConnection> connections
        {
            get { return list; }
        }

        public static bool Listen(MatchInfo matchInfo, int listenPort)
        {
            return Listen(listenPort);
        }

        public static bool Listen(int serverPort)
        {
            active = true;
            return true;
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

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            conn.player = player;
            return true;
        }
    }

    public class NetworkClient
    {
        internal readonly Handlers handlers = new Handlers();
        internal NetworkConnection toServer;

        public bool isConnected
        {
            get { return toServer != null; }
        }

        public NetworkConnection connection
        {
            get { return toServer; }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers.Register(msgType, handler);
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return toServer != null && toServer.Send(msgType, msg);
        }
    }

    public static class ClientScene
    {
        public static void RegisterPrefab(GameObject prefab)
        {
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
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
            singleton = null;
            NetworkServer.list.Clear();
            NetworkServer.active = false;
            NetworkServer.handlers.Clear();
        }

        private void Awake()
        {
            singleton = this;
        }

        public int numPlayers
        {
            get { return NetworkServer.list.FindAll(c => c != null && c.player != null).Count; }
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
            return StartHost();
        }

        /// <summary>A server with the host's own client on local connection 0.</summary>
        public virtual NetworkClient StartHost()
        {
            NetworkServer.Listen(networkPort);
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
            return StartClient();
        }

        public NetworkClient StartClient()
        {
            Debug.LogError("[network] no server at " + networkAddress + ":" + networkPort);
            return null;
        }

        public void StopClient()
        {
            if (client != null) client.toServer = null;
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
        }

        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
        {
        }
    }
}
