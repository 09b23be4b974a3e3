/*
 * Provides the base for scene modules built from a JSON description. Create copies the type, id,
 * label, loop flag, timings and params out of the JSON and applies any position, rotation or scale
 * in params to the transform. It then calls the virtual hooks InitializeTransitions, LoadResources
 * and Initialize, which subclasses fill in. Serialize writes the same fields back, so a module can
 * be rebuilt from its own output, which is what the parameterless Initialize does. The QList and
 * NetworkManager objects are looked up by name once and cached in static fields shared by every
 * module.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

/// <summary>
/// Modules are the low level containers of application logic.
/// 
/// Use a Morph to alter an existing module or adapt one of the concrete type implementations.
/// 
/// </summary>
public abstract class Module : MonoBehaviour {
    /// <summary>
    /// Filled on the first GetQList call and shared by every Module instance; the scene is searched
    /// again only while this is null.
    /// </summary>
    private static QList mQlist;
    private static GameObject nm;
	
	public bool isDisplay;
	public bool needsDBValue;
	
	private string type;
	private string label;
	
	public JSONClass parameters;
    public GameObject parentObject;
    public Timings Timings { get; set; }
    protected string id;
    protected List<WebAsset> webAssets;

    public string Type {
        get { return type; }
        set { type = value; }
    }

    public string Label {
        get { return label; }
        // Setting the label also renames the GameObject, so anything that finds this object by
        // name sees the new label.
        set {
            label = value;
            gameObject.name = label;
        }
    }

    public bool AutoDisable { get; set; }

    public bool Loop { get; set; }

    public string Id {
        get { return id; }
        set { id = value; }
    }
    
    public List<WebAsset> WebAssets {
        get { return webAssets; }
        set { webAssets = value; }
    }

    /// <summary>
    /// Adapter method for compatibility with existing morphs and scenes
    /// </summary>
    public Module Create(JSONClass json, GameObject parentObject, GameObject gameObj)
    {
        needsDBValue = false;
        Timings = new Timings(json);
        type = json["type"];
        parameters = json["params"].AsObject;
        Loop = json["loop"].AsBool;
        id = json["id"];

        // When the JSON has no label this leaves Label null, and the type name is used as both
        // label and GameObject name instead.
        Label = json["label"];
        if (Label == null) {
            Label = type;
        }
        
        this.parentObject = parentObject;

        // Order matters: parameters is assigned above before InitializeTransform reads position,
        // rotation and localScale from it, and Initialize runs last so a subclass sees
        // transitions, transform and resources already set up.
        InitializeTransitions(json);
        InitializeTransform();
        LoadResources();
        Initialize(json);
        
		// These run after Initialize, so any value a subclass set for isDisplay or AutoDisable
		// inside Initialize is overwritten here.
		isDisplay = true;
		AutoDisable = false;
		gameObject.name = Label;

        return this;
    }

    public Module Create(string type, GameObject parentObject, GameObject gameObj)
    {
        needsDBValue = false;
        this.type = type;
        Label =  type;
        this.parentObject = parentObject;
        Timings = new Timings();
        parameters = new JSONClass();
        Debug.Log("params " + parameters);
        // A module created from a type alone gets a fresh GUID as its id, whereas the JSON path
        // takes the id from the document.
        id = System.Guid.NewGuid().ToString();
        isDisplay = true;
        return this;
    }
    
    public void InitializeFromJSON(JSONNode module)
    {
        Initialize(module);
    }
    
    public virtual void LoadResources()
    {
    }
    
    public virtual void Initialize()
    {
        // Rebuilds the module from its own serialized state, so a subclass only has to handle the
        // JSON form in Initialize(JSONNode).
        Initialize(Serialize());
    }
    
    protected virtual void Initialize(JSONNode module)
    {
    }
    
    protected virtual void InitializeTransitions(JSONNode json)
    {
    }

    public virtual IEnumerator Execute () {
		SetVisible();
        yield return null;
    }
    
    public virtual void EnableWithoutTransitions()
    {
        gameObject.SetActive(true);
        // The parent is activated too, because an active child under an inactive parent still
        // would not show.
        parentObject.SetActive(true);
    }
    
    public virtual bool IsActive()
    {
        return gameObject.activeSelf;
    }

    public virtual void DisableWithoutTransitions () {
        gameObject.SetActive(false);
    }

    protected QList GetQList () {
        if (mQlist == null) {
            mQlist = GameObject.Find(QList.NAME).GetComponent<QList>();
        }
		
        return mQlist;
    }

    protected GameObject GetNetworkManager()
    {
        if (nm == null)
        {
            nm = GameObject.Find("NetworkManager");
        }

        return nm;
    }

    /// <summary>
    /// Looks up an object named after the type. If another object has that name, this one is
    /// renamed and deactivated, and the existing one is returned. For example, with type "Plane"
    /// and a scene object already named "Plane", this module becomes "PlaneDuplicate" and is
    /// hidden. Otherwise this module is activated and returned.
    /// </summary>
    protected GameObject RemoveDuplicates()
    {
        GameObject moduleExists = GameObject.Find(Type);

        GameObject ret;

        if (moduleExists != null && moduleExists != gameObject)
        {
            ret = moduleExists;
            
            Label = string.Format("{0}{1}", type, "Duplicate");

            gameObject.SetActive(false);
        }
        else
        {
            ret = gameObject;
            
            ret.SetActive(true);
        }
        
        return ret;
    }
    
    public virtual GameObject GetGameObject()
    {
        return gameObject;
    }
    
    public virtual void SetInvisible()
    {
        // Stopping all coroutines also halts an Execute still in progress, not only the renderer.
        StopAllCoroutines();

        if (GetGameObject().GetComponent<MeshRenderer>() != null)
        {
            GetGameObject().GetComponent<MeshRenderer>().enabled = false;
        }        
    }
    
    public virtual void SetVisible()
    {
        if (GetGameObject().GetComponent<MeshRenderer>() != null)
        {
            GetGameObject().GetComponent<MeshRenderer>().enabled = true;
        }
    }

    public virtual JSONClass SerializeParams()
    {
        return parameters;
    }
    
    /// <summary>
    /// preDelay and postDelay come from Timings, and a webAssets array of name/url pairs is written
    /// only when the list exists.
    /// </summary>
    public virtual JSONClass Serialize()
    {
        JSONClass json = new JSONClass();
        json.Add("preDelay", new JSONData(Timings.Predelay));
        json.Add("postDelay", new JSONData(Timings.Postdelay));
        json.Add("type", new JSONData(Type));
        json.Add("id", new JSONData(Id));
        json.Add("label", new JSONData(Label));
        json.Add("loop", new JSONData(Loop));
        json.Add("params", SerializeParams());
        
        if (webAssets != null)
        {
            json.Add("webAssets", new JSONArray());
            foreach (var a in webAssets)
            {
                JSONClass wa = new JSONClass();
                wa.Add("name", a.getName());
                wa.Add("url", a.Url);
                json["webAssets"].Add(wa);
            }
        }

        return json;
    }

    protected void InitializeTransform()
    {
        // Each of the three transform values is applied only when params holds a non-empty array
        // for it; rotation is read as Euler angles in degrees.
        if (parameters["position"] != null && parameters["position"].Count != 0)
        {   
            transform.position = DataUtilities.GetPosition(parameters["position"].AsArray);
        }
        
        if (parameters["rotation"] != null && parameters["rotation"].Count != 0)
        {
            transform.rotation = Quaternion.Euler(DataUtilities.GetVector3Float(parameters["rotation"].AsArray));
        }

        if (parameters["localScale"] != null && parameters["localScale"].Count != 0)
        {
            transform.localScale = DataUtilities.GetVector3Float(parameters["localScale"].AsArray);
		}
	}

    /// <summary>
    /// position, rotation and localScale resolve to the transform, which holds all three
    /// properties; any other name is a property of the module itself.
    /// </summary>
    public virtual object GetBaseProperty(string name)
    {
        switch (name) {
            case "position":
                break;
            case "rotation":
                break;
            case "localScale":
                break;        
            default:
                return this;
        }

        return gameObject.transform;
    }

    /// <summary>
    /// Predelay and Postdelay resolve to the Timings object that owns them. Url resolves to the
    /// first web asset, creating a list holding one asset named "url" with an empty address if
    /// there is none. Any other name gives null.
    /// </summary>
    public object GetNestedProperty(string name)
    {
        switch (name)
        {
            case "Predelay":
            case "Postdelay":
                return Timings;
            case "Url":
                if (webAssets == null)
                {
                    webAssets = new List<WebAsset>();
                }
                if (webAssets.Count == 0)
                {
                    webAssets.Add(new WebAsset("url", string.Empty));
                }
                return webAssets[0];
            default:
                break;
        }

        return null;
    }
}
