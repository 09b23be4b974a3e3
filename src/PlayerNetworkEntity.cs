using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

/// <summary>
/// The player prefab's component. On the server it sends the operator's cues and reloads to every
/// client; on a client it relays datastore values to the server, which records and shares them.
/// </summary>
public class PlayerNetworkEntity : NetworkBehaviour
{
    // messages of the calls that have no message type of their own in MyMsgType
    public const short RpcResetMsg = MsgType.Highest + 5;
    public const short CmdDatastoreRelayMsg = MsgType.Highest + 6;

    void Awake()
    {
        if (NetworkServer.active)
        {
            NetworkServer.RegisterHandler(CmdDatastoreRelayMsg, OnCmdDatastoreRelayTransaction);
        }
        if (NetworkManager.singleton != null && NetworkManager.singleton.client != null)
        {
            NetworkManager.singleton.client.RegisterHandler(RpcResetMsg, OnRpcReset);
        }
    }

    /// <summary>
    /// The local player goes by the name that the modules relaying through it look for.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        gameObject.name = "PlayerEntity";
    }

    /// <summary>
    /// Every client, the server's own local one too, executes the syncpoint.
    /// </summary>
    public void RpcCueSyncpoint(int syncpoint)
    {
        SyncPointMessage message = new SyncPointMessage();
        message.syncpoint = syncpoint;
        NetworkServer.SendToAll(MyMsgType.SyncpointReceive, message);
    }

    /// <summary>
    /// Every client reloads its cue list from its URL and starts again at syncpoint 0.
    /// </summary>
    public void RpcReset()
    {
        NetworkServer.SendToAll(RpcResetMsg, new PulseMessage());
    }

    public void CmdDatastoreRelayTransaction(string key, string value)
    {
        DataStorePutMessage message = new DataStorePutMessage();
        message.dsKey = key;
        message.dsValue = value;
        NetworkManager.singleton.client.Send(CmdDatastoreRelayMsg, message);
    }

    private void OnRpcReset(NetworkMessage netMsg)
    {
        NetworkController_Client nc = GameObject.Find("NetworkManager").GetComponent<NetworkController_Client>();
        if (nc == null || nc.selectedEventServer == null)
        {
            return;
        }

        if (nc.qlist != null)
        {
            nc.qlist.reset();
            foreach (SolbeRio.Syncpoint s in nc.qlist.syncpoints)
            {
                foreach (Module m in s.modules)
                {
                    Destroy(m.gameObject);
                }
                Destroy(s.gameObject);
            }
            Destroy(nc.qlist.gameObject);
        }
        nc.StartCoroutine(nc.getQList(nc.selectedEventServer.qListUrl));
    }

    /// <summary>
    /// The server records the client's value, shares it with every client's datastore and, for a
    /// rawRecoVector_&lt;n&gt; key, starts the image projection unless one is running.
    /// </summary>
    private void OnCmdDatastoreRelayTransaction(NetworkMessage netMsg)
    {
        DataStorePutMessage message = netMsg.ReadMessage<DataStorePutMessage>();
        NetworkController_ES es = GameObject.Find("NetworkManager").GetComponent<NetworkController_ES>();
        int client = netMsg.conn.connectionId;

        if (!es.clientValues.ContainsKey(client))
        {
            es.clientValues[client] = new Dictionary<string, string>();
        }
        es.clientValues[client][message.dsKey] = message.dsValue;

        NetworkServer.SendToAll(MyMsgType.DataStorePut, message);

        if (message.dsKey.StartsWith("rawRecoVector_") && !es.CALCULATING_IMAGE_PROJECTION)
        {
            es.StartCoroutine(es.calculateImageProjectionPlane(message.dsKey));
        }
    }
}
