using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Used by the server to instruct a client to add a value to their local storage.
/// 
/// </summary>
public class DataStorePutMessage : MessageBase
{	
    /// <summary>
    /// The datastore key to add.
    /// </summary>
    public string dsKey;
    
    /// <summary>
    /// The value corresponding to that key.
    /// </summary>
    public string dsValue;

	/// <summary>
    /// Serializes the message with writer into a string.
    /// </summary>
    /// <param name="writer">The network writer.</param>
    public override void Serialize(NetworkWriter writer)
    {
        // Deserialize must read the fields in the same order they are written here: key first,
        // then value.
        writer.Write(dsKey);
        writer.Write(dsValue);
    }

    /// <summary>
    /// Destrializes the message with reader into a string.
    /// </summary>
    /// <param name="reader">The network Reader.</param>
	public override void Deserialize(NetworkReader reader)
    {
        dsKey = reader.ReadString();
        dsValue = reader.ReadString();
    }
	
}
