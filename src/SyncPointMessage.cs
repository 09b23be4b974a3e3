using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A SyncPointMessage is used by the server (RPC) to a client to instruct a
/// particular Syncpoint to become visible.
/// </summary>
public class SyncPointMessage : MessageBase
{  
    /// <summary>
    /// The syncpoint ID that should appear.
    /// </summary>
    public int syncpoint;

    /// <summary>
    /// Serializes the message with writer into packed 32-bit words.
    /// </summary>
    /// <param name="writer">The network writer.</param>
    public override void Serialize(NetworkWriter writer)
    {
        // A negative id is cast to uint, and Deserialize casts it back, so it arrives unchanged.
        // Packed encoding makes small ids shorter on the wire.
        writer.WritePackedUInt32((uint)syncpoint);
    }

    /// <summary>
    /// Destrializes the message with reader into packed 32-bit words.
    /// </summary>
    /// <param name="reader">The network Reader.</param>
	public override void Deserialize(NetworkReader reader)
    {
        syncpoint = (int)reader.ReadPackedUInt32();
    }
}
