/*
 * Extends the Unity networking manager to pass data between the server and clients into the QList.
 * The server caps connections at 150 and spawns one player object per connection, handing it to a
 * NetworkController_ES component on the same object. Clients register handlers for custom message
 * types. These handlers write a normalized vector or key/value pairs into the QList datastore, or
 * run a syncpoint on the QList. Every handler looks up the object named "QList" again for each
 * message.
 */
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;

public class MyNetworkManager : NetworkManager
{
    private double serverTime;

    public override void OnStartServer()
    {
        base.OnStartServer ();
        // Records the network time when the server starts.
        serverTime = Network.time;

        maxConnections = 150;

        Debug.Log("serverTime " + serverTime);
    }
    
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        ClientScene.RegisterPrefab(playerPrefab);
        // Registering the prefab lets clients spawn the player object the server creates here.
        GameObject player = (GameObject)Object.Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
        player.name = "PlayerEntity";
        gameObject.GetComponent<NetworkController_ES>().serverPlayerEntity = player.GetComponent<PlayerNetworkEntity>();
        player.SetActive(true);
        // A hostId of -1 marks the host's own local connection, whose player object is kept
        // inactive.
        if (conn.hostId == -1) {
            player.name = "PlayerEntity";
            player.SetActive(false);
        }
        NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);

        // Handlers are registered again on every player added when the server has a local client;
        // registering the same message type replaces the previous handler.
        if (client == null) { return; }
        client.RegisterHandler(MyMsgType.NormVector, OnNormVector);
        client.RegisterHandler(MyMsgType.DataStorePut, OnDataStorePut);
        client.RegisterHandler(MyMsgType.SyncpointReceive, OnReceivedSyncpoint);
        client.RegisterHandler(MyMsgType.PulseReceive, OnPulse);
    }
    
    public override void OnStartClient (NetworkClient client)
    {
        maxConnections = 150;
        client.RegisterHandler(MyMsgType.NormVector, OnNormVector);
        client.RegisterHandler(MyMsgType.DataStorePut, OnDataStorePut);
        client.RegisterHandler(MyMsgType.SyncpointReceive, OnReceivedSyncpoint);
        client.RegisterHandler(MyMsgType.PulseReceive, OnPulse);
        // Unlike the server path, clients also handle disconnection.
        client.RegisterHandler(MsgType.Disconnect, OnNetworkDisconnect);
    }

    public override void OnServerConnect (NetworkConnection conn)
    {
        Debug.Log("connID " + conn.connectionId);
        base.OnServerConnect (conn);
    }

    public override void OnClientConnect(NetworkConnection conn)
    {
        base.OnClientConnect(conn);
    }
    
    public void OnNormVector(NetworkMessage netMsg)
    {

        NormVectorMessage normVectorMessage = netMsg.ReadMessage<NormVectorMessage>();
        
        GameObject qlist = GameObject.Find("QList");
        QList q = qlist.GetComponent<QList>();

        // The message carries a JSON array whose first two entries are x and y. The complements
        // are stored as 1 minus each value, so x = 0.25 also stores normalizedVector_x_comp =
        // 0.75.
        JSONNode nodes = JSONNode.Parse(normVectorMessage.normVector);

        q.ServiceManager.Datastore.Put("normalizedVector_x", nodes[0]);
        q.ServiceManager.Datastore.Put("normalizedVector_y", nodes[1]);
        q.ServiceManager.Datastore.Put("normalizedVector_x_comp", new JSONData(1.0f - nodes[0].AsFloat));
        q.ServiceManager.Datastore.Put("normalizedVector_y_comp", new JSONData(1.0f - nodes[1].AsFloat));
    }
    
    public void OnDataStorePut(NetworkMessage netMsg)
    {
        DataStorePutMessage dataStorePutMessage = netMsg.ReadMessage<DataStorePutMessage>();

        GameObject qlist = GameObject.Find("QList");
        QList q = qlist.GetComponent<QList>();
        q.ServiceManager.Datastore.Put(dataStorePutMessage.dsKey, dataStorePutMessage.dsValue);
    }

    public void OnReceivedSyncpoint(NetworkMessage netMsg)
    {
        SyncPointMessage syncPointMessage = netMsg.ReadMessage<SyncPointMessage>();

        GameObject qlist = GameObject.Find("QList");
        QList q = qlist.GetComponent<QList>();        
        // The received syncpoint value is passed straight to QList.Execute.
        q.Execute(syncPointMessage.syncpoint);
    }

    public void OnPulse(NetworkMessage netMsg)
    {
        Debug.Log("OnPulse");
    }

    public void OnNetworkDisconnect(NetworkMessage netMsg)
    {
        Debug.Log("OnNetworkDisconnect");
        
        GameObject qlist = GameObject.Find("QList");
		QList q = qlist.GetComponent<QList>();
        // A fixed value is passed to QList.Execute when the connection drops.
        q.Execute(3);
    }
}
