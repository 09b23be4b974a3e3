using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Plane : Module
{
	/// <summary>
	/// EnableWithoutTransitions runs before SetInvisible and the color setup, so the plane starts
	/// enabled but hidden.
	/// </summary>
	protected override void Initialize(JSONNode module)
	{
		EnableWithoutTransitions();
		SetInvisible();
		InitializePlaneWithColor();
	}

	/// <summary>
    /// Provides the basic JSON interface for building the qlist file
    /// </summary>
    /// <returns>The params as a JSONClass.</returns>
    public override JSONClass SerializeParams()
    {
        JSONClass obj = new JSONClass();
        obj.Add("position", DataUtilities.Serialize(transform.position));
        obj.Add("rotation", DataUtilities.Serialize(transform.rotation.eulerAngles));
        obj.Add("localScale", DataUtilities.Serialize(transform.localScale));
        obj.Add("color", DataUtilities.Serialize(gameObject.GetComponent<Renderer>().material.color));
        return obj;
    }

	/// <summary>
	/// Coroutine for executing the module, initializes color if needed and calls
	/// Module to show the plane
	/// </summary>
	public override IEnumerator Execute()
	{
		// The color is read again at run time when it is linked to a datastore value, since that
		// value may have changed after Initialize.
		if( needsDBValue )
		{
			gameObject.GetComponent<Renderer>().material.color = DataUtilities.GetColor( parameters["color"].AsArray );
		}

		SetVisible();
		yield return null;
	}

	/// <summary>
	/// Initializes the plane with color from JSON values.
	/// </summary>
	protected void InitializePlaneWithColor()
	{
		// The "color" parameter is applied once here even when it will be refreshed from the
		// datastore in Execute.
		needsDBValue = DataUtilities.CheckForDatastoreValue( parameters["color"] );
		
		gameObject.GetComponent<Renderer>().material.color = DataUtilities.GetColor( parameters["color"].AsArray );
	}

	/// <summary>
    /// This method utilizes a FieldInfo object because Vuforia does not have a GetProperty method.  
    /// It returns either the transform or the material based on the propertyName that is passed in.
    /// </summary>
    /// <returns>The base property object.</returns>
    /// <param name="name">Property name.</param>
    public override object GetBaseProperty( string name )
    {
        // Callers asking for "color" get the material. Every other name gets the transform.
        if( name.Equals("color"))
        {
            return gameObject.GetComponent<Renderer>().material;
        }

        return transform;
        
    }
}
