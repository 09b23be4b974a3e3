using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Abstract class for Services that require periodic updates.
/// This tracks how often to refresh the Service's data, is a container
/// for delegates, and starts/stops polling.
/// </summary>
public abstract class PeriodicService : Service
{
	/// <summary>
	/// Definition of the delegate for attaching to a Service
	/// </summary>
	/// <param name="data">Data being passed</param>
	public delegate void Notification( ServiceData data );


	// list of all the methods (Modules) that are waiting for us to notify them of data updates
	protected List<Notification> attachedNotifications;

	// rate to refresh this Service's data
	private float rate;

	// boolean for enabling/disabling upadtes on this Service
	protected bool service_enabled;

	// boolean for tracking if this Service has been set as 'polling'
	protected bool isPolling;

	/// <summary>
	/// Refreshes this Service's data; invoked repeatedly while polling
	/// </summary>
	public abstract void Refresh();

	/// <summary>
    /// Gets the invocation rate.
    /// </summary>
    /// <value>The invocation rate.</value>
    public float Rate
    {
        get { return rate; }
    }

	/// <summary>
	/// Initialize the Service, specifically create our list of Notifications
	/// and read in the URI from the qList
	/// </summary>
	/// <param name="qlist">Qlist.</param>
	/// <param name="serviceData">Service data.</param>
	public override void Create( QList qlist, JSONNode serviceData )
	{
		base.Create( qlist, serviceData );
		
		attachedNotifications = new List<Notification>();
		
		rate = serviceData["rate"].AsFloat;
	}

	/// <summary>
	/// Provide data to all the attached Notifications (delegates) and call them with
	/// the data being provided.
	/// </summary>
	/// <param name="data">the data that the delegate will pass along</param>
	public virtual void Notify( ServiceData data )
	{
		foreach( Notification method in attachedNotifications.ToArray() )
		{
			method( data );
		}
	}

	/// <summary>
	/// used by the OSC logic to start sending data to all Notification delegates
	/// </summary>
	private void StartPolling()
	{
		if(!isPolling)
		{
			// Refresh runs immediately and then every Rate seconds. The isPolling flag stops a
			// second schedule from being added.
			InvokeRepeating( "Refresh", 0, Rate);
		}

		isPolling = true;
	}

	/// <summary>
	/// used by the OSC logic to stop sending data to all Notification delegates
	/// </summary>
	private void StopPolling()
	{
		if(isPolling)
		{
			// CancelInvoke with no arguments cancels every invoke on this behaviour, not only
			// Refresh.
			CancelInvoke();
		}

		isPolling = false;
	}

	/// <summary>
	/// Register a Service with this Module; this service will call the 'Receive' method
	/// of the module when data are available.
	/// </summary>
	/// <param name="module">Module requesting data</param>
	public void AddModule( ServiceModule module )
	{
		attachedNotifications.Add( module.Receive );
		
		// Polling starts when the first module is added and stops when the last one is removed.
		if ( attachedNotifications.Count == 1 )
		{
			StartPolling();
		}
	}

	/// <summary>
	/// Remove a registration of a method with this Module
	/// </summary>
	/// <param name="module">Module.</param>
	public void RemoveModule( ServiceModule module )
	{
		// Receive is matched by delegate equality, meaning the same method on the same instance.
		attachedNotifications.Remove( module.Receive );
	
		if ( attachedNotifications.Count == 0 )
		{
			StopPolling();
		}
	}
}
