using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Class for interception and conversion of registered messages.
/// </summary>
public class MyMsgType
{  
    //NormVector is sent when server has calculated x,y interjection coordinates
    static public short NormVector = MsgType.Highest + 1;
    //DataStorePut is sent when server wants client to take the DSKey,DSVal and add it to its local store
    static public short DataStorePut = MsgType.Highest + 2;
    //send a SyncpointReceive requesting listeners to enable the identified syncpoint
    static public short SyncpointReceive = MsgType.Highest + 3;
        //send a PulseReceive requesting event server to inform the active client
    static public short PulseReceive = MsgType.Highest + 4;
}
