using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Pulse message that can be sent and received.  Without overriding the functions, acts as a simple pulse.
/// </summary>
public class PulseMessage : MessageBase
{	
	
}
