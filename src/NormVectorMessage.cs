using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sets a datastore value normvec for listeners
/// </summary>
public class NormVectorMessage : MessageBase
{	
    // NormalVector stored as a string
	public string normVector;
	
    /// <summary>
    /// Serializes the message with writer into a string.
    /// </summary>
    /// <param name="writer">The network writer.</param>
    public override void Serialize(NetworkWriter writer)
    {
        // The client gets the serialized JSON of the projected Vector2 as a string.
        writer.Write(normVector);
    }

    /// <summary>
    /// Destrializes the message with reader into a string.
    /// </summary>
    /// <param name="reader">The network Reader.</param>
	public override void Deserialize(NetworkReader reader)
    {
        normVector = reader.ReadString();
    }
	
}
