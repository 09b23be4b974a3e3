using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Modules for Spectator that are RPC/Idempotent, meaning that they can be used
/// to only send information to a machine without requiring a response from
/// that machine
/// </summary>
public class OpenWebPage : Module
{
	private string _url; 

	/// <summary>
	/// Returns the URL 
	/// </summary>
	public string URL
	{
		get { return _url; }
		set { _url = value; }
	}

	/// <summary>
	/// Reads params.URL and hides the module. Opening the page waits for Execute.
	/// </summary>
	protected override void Initialize( JSONNode module)
	{
		URL = module["params"]["URL"].Value;
	
		SetInvisible();
	}

	/// <summary>
	/// Returns an empty object, so URL is not written back when params are serialized.
	/// </summary>
	public override JSONClass SerializeParams()
	{
		return new JSONClass();
	}

	/// <summary>
	/// Coroutine for executing the module. This module executes and disables itself immediately
	/// </summary>
	public override IEnumerator Execute()
	{
		Application.OpenURL( URL );
		yield return null;
	}


}
