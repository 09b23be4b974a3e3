/*
 * Tweens properties of a target module towards values read from this morph's params. Initialize
 * turns each key under params.params into a MorphItem kept both in an ordered list and in a key
 * lookup, and the target is found through the QList by the id in params. Execute calls
 * ExecuteMorph, which picks a DOTween tween for each item from the target's runtime type name and
 * the item key: volume for audio types, material colour for plane types, and position, rotation or
 * scale otherwise. With Loop set, the current tween is kept and restarted every Time seconds until
 * SetInvisible clears ShouldBeRunning.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;

/// <summary>
/// Base class for user defined morphs
/// </summary>
public class Morph : Module
{
    
    /// <summary>
    /// One morph target value: the property key and its parsed value, such as a Color, Vector3 or
    /// float.
    /// </summary>
    public class MorphItem {
        public string key;
        public object data;

        public MorphItem(string key, JSONNode node) {
            this.key = key;
            data = DataUtilities.Parse(key, node);
        }
        
        public MorphItem(string key, object data) {
            this.key = key;
            this.data = data;
        }
    }
    
    // This is the list of targets and their ModuleIds
    public List<Module> targets;
    private List<string> targetModuleIds;

    // Here are the morph item definitions and accessors
    public List<MorphItem> morphItems;
    /// <summary>
    /// Holds the same MorphItem objects as morphItems, so changing an item's data through this
    /// lookup also changes it in the ordered list.
    /// </summary>
    public Dictionary<string, MorphItem> morphMappings;
    
    protected virtual object Parse(string key, JSONNode node) {
        return DataUtilities.Parse(key, node);
    }
    
    /// <summary>
    /// Dictionary.Add throws on a key that is already present, so each key can be added once until
    /// Initialize clears both collections.
    /// </summary>
    public void AddMorphItem(string key, object data) {
        var item = new MorphItem(key, data);
        
        morphMappings.Add(key, item);
        morphItems.Add(item);
    }
    
    /// <summary>
    /// Unknown keys are ignored rather than added.
    /// </summary>
    public void UpdateMorphItem(string key, object data){
		if (HasMorphItem(key))
        {
			morphMappings[key].data = data;
            
        }
    }
    
    public bool HasMorphItem(string key) {
        return morphMappings.ContainsKey(key);
    }

    public object GetMorphItemValue(string key) {
        if (HasMorphItem(key)) {
        	return morphMappings[key].data;
        }

        return null;
    }
    
    /// <summary>
    /// Resolves the target lazily from params.id through the QList when the list is empty. It
    /// returns null, not an empty list, when there is no id or no module with that id, and
    /// ExecuteMorph relies on that null.
    /// </summary>
    protected virtual List<Module> GetTargets() {
        if (targets == null) {
            targets = new List<Module>();
            targetModuleIds = new List<string>();
        }

        if (targets.Count == 0) {
            if (parameters["id"] != null && GetQList().GetModuleByID(parameters["id"]) != null) {
                Module module = GetQList().GetModuleByID(parameters["id"]);
                targets.Add(module);
            } else {
				return null;
			}
        }
        
        return targets;
    }

    public Module Target {
        get {
            GetTargets();    
            if (targets.Any()) {
                return targets[0];
            }
            return null;
        }
        set {
            // Needs at least one target already in the list, since it replaces index 0.
            targets[0] = value;
        }
    }
    
    /// <summary>
    /// Makes the list hold a single entry when empty, then always puts the module in slot 0, so
    /// only the first target is replaced.
    /// </summary>
    public void SetTarget(Module m) {

        if (targets.Count == 0) {
            targets = new List<Module>();
            targets.Add(m);
        }
            
        targets[0] = m;
    }
    
    public bool HasTarget() {
        return targets != null && targets.Count > 0;
    }

    public GameObject GetTargetGameObject() {
        if (Target == null) { 
            return null;
        }
        
        return Target.gameObject;
    }

    /// <summary>
    /// Stores the id in slot 0 and resolves it to the target module through the QList at the same
    /// time.
    /// </summary>
    public void SetTargetModuleId(string Id) {
        if (targetModuleIds == null || targetModuleIds.Count == 0) {
            targetModuleIds = new List<string>();
            targetModuleIds.Add(Id);
        }
        
        targetModuleIds[0] = Id;
        SetTarget(GetQList().GetModuleByID(Id));
    }

    public string GetTargetId() {
        if (targetModuleIds != null && targetModuleIds.Count > 0) {
            return targetModuleIds[0];
        }

        // Thrown when no target id has been stored through SetTargetModuleId.
        throw new System.ArgumentOutOfRangeException("targets");
    }
    
    public void RemoveTarget() {
        // Only blanks the stored id; the target module in the targets list stays as it is.
        targetModuleIds[0] = string.Empty;
    }
    
    public void RemoveTarget(string Id) {
        if (Id == targetModuleIds[0]) {
            targetModuleIds[0] = string.Empty;
        }
    }
    
	public bool shouldBeRunning;

	public bool ShouldBeRunning {
		get { return shouldBeRunning; }
		set { shouldBeRunning = value; }
	}

    private float time;

    public float Time {
        get { return time; }
        set { time = value; }
    }

	/// <summary>
	/// Does not call the base version: the renderer stays enabled and coroutines keep running, but
	/// clearing ShouldBeRunning ends the LoopAnimation loop after its current wait.
	/// </summary>
	public override void SetInvisible()
    {
		ShouldBeRunning = false;
    }

	/// <summary>
	/// needsDBValue is set once any key reads the datastore.
	/// </summary>
	protected override void Initialize(JSONNode module)
    {
		ShouldBeRunning = false;
		// A missing Time reads as 0, giving tweens of zero duration.
		Time = parameters["Time"].AsFloat;
		// Cleared first so that calling Initialize again does not hit duplicate keys in
		// AddMorphItem.
		morphItems.Clear();
		morphMappings.Clear();

		foreach (var key in DataUtilities.GetAttributeKeys(parameters, "params"))
        {
            
			needsDBValue = needsDBValue || DataUtilities.CheckForDatastoreValue(parameters["params"][key]);
			AddMorphItem (key, DataUtilities.Parse (key, parameters ["params"][key]));
        }
	}

	/// <summary>
	/// Creates both collections before Create calls Initialize, which clears and fills them.
	/// </summary>
	private void Awake () {
		morphItems = new List<MorphItem>();
		morphMappings = new Dictionary<string, MorphItem>();
	}

    public System.Collections.IEnumerator coroutine = null;
    public DG.Tweening.Tweener currentTween = null;
    private IEnumerator LoopAnimation()
	{
		// Auto-kill is turned off so the finished tween can still be rewound; linear easing
		// applies to each replay.
		currentTween.SetAutoKill(false).SetEase(Ease.Linear);
		while (ShouldBeRunning)
		{
			// Waits one tween duration and then rewinds and replays, so with Time 2 the tween
			// restarts every 2 seconds, about when the previous run ends.
			yield return new WaitForSeconds(Time);

			currentTween.Goto(0f , true);
		}
	}


    public override IEnumerator Execute()
    {
        ShouldBeRunning = true;

        // Runs the base Execute, which enables the renderer, alongside the morph.
        StartCoroutine(base.Execute());
        if (Loop)
		{
            // On the first looped run the tween is created and then looped. Later, the loop is
            // started again only if the tween is not already playing, so a second Execute does not
            // stack another loop on top.
            if(currentTween == null)
            {
                ExecuteMorph();
                StartCoroutine(LoopAnimation());
            }
            else
            {
                if (!currentTween.IsPlaying())
                {
                    StartCoroutine(LoopAnimation());
                }
            }
		}
		else
		{
            // Without Loop, every Execute builds fresh tweens from the morph items.
            ExecuteMorph();
        }

        yield return null;
    }

    public virtual void ExecuteMorph ()
	{
        var targets = GetTargets();
        if (targets == null)
        {
            return;
        }

        foreach (var target in targets)
        {
            ExecuteMorph(target);
        }
    }

    /// <summary>
    /// Same fields as the base Serialize but without webAssets.
    /// </summary>
    public override JSONClass Serialize()
    {
		JSONClass json = new JSONClass();
		json.Add("preDelay", new JSONData(Timings.Predelay));
		json.Add("postDelay", new JSONData(Timings.Postdelay));
		json.Add("type", new JSONData(Type));
        json.Add("id", new JSONData(Id));
		json.Add("label", new JSONData(Label));
        json.Add("loop", new JSONData(Loop));
		json.Add("params", SerializeParams());
		return json;
    }

    public override JSONClass SerializeParams() {
		JSONClass json = new JSONClass();
        // Time and the target id are stored next to a nested params object with one entry per
        // morph item, matching what Initialize and GetTargets read back.
        json.Add("Time", new JSONData(Time));
        json.Add("id", Target.Id);
        
		JSONClass paramItems = new JSONClass();
		foreach (var item in morphItems)
        {
            if (item.key == "color")
            {
                paramItems.Add(item.key, DataUtilities.Serialize(GetTargets()[0].GetGameObject().GetComponent<Renderer>().material.color));
            }
            paramItems.Add(item.key, DataUtilities.Serialize(item.data));
		}

		json.Add ("params", paramItems);
        return json;
    }
    
    public virtual void ExecuteMorph (Module target)
    {
        // A null target is logged and skipped, so the remaining targets in ExecuteMorph() are
        // still processed.
        if(target == null)
        {
            Debug.Log("Morph target is null");
            return;
        }
        if (currentTween != null)
        {
            Debug.Log("Morph already exists");
            // Only the reference is dropped; a tween created before keeps running on its own.
            currentTween = null;
        }
        foreach(var item in morphItems)
        {
            // Items that read the datastore are parsed again from params on every run, so each
            // tween uses the current datastore value.
            if (needsDBValue)
            {
                UpdateMorphItem(item.key, DataUtilities.Parse(item.key, parameters["params"][item.key]));
            }
            // AudioVolume Morphs
            if (target.GetType().ToString() == "AudioPlay")
            {
                currentTween = DOTween.To(
                    () => target.GetGameObject().GetComponent<AudioPlay>().Volume,
                    x => target.GetGameObject().GetComponent<AudioPlay>().Volume = x,
                    (float)item.data,
                    Time
                );
            }
            else if (target.GetType().ToString() == "RandomAudio")
            {
                currentTween = DOTween.To(
                    () => target.GetGameObject().GetComponent<RandomAudio>().Volume,
                    x => target.GetGameObject().GetComponent<RandomAudio>().Volume = x, 
                    (float)item.data,
                    Time
                );
            }
            else
            {
	            // True once a colour tween has been made, which skips the transform handling below.
	            bool handled = false;
	            // Colour morphs for plane types
	            switch (target.GetType().ToString())
                {
                    case "Plane":
                        switch (item.key.ToLower())
                        {
                            case "color":
                                currentTween = DOTween.To(
                                    () => target.GetGameObject().GetComponent<Renderer>().material.color,
                                    x => target.GetGameObject().GetComponent<Renderer>().material.color = x, 
                                    (Color)item.data, 
                                    Time
                                );
                                handled = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "BackgroundPlane":
                        switch (item.key.ToLower())
                        {
                            case "color":
                                currentTween = DOTween.To(
                                    () => target.GetGameObject().GetComponent<Renderer>().material.color,
                                    x => target.GetGameObject().GetComponent<Renderer>().material.color = x, 
                                    (Color)item.data, 
                                    Time
                                );
                                handled = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    case "ImagePlane":
                        switch (item.key.ToLower())
                        {
                            case "color":
                                currentTween = DOTween.To(
                                    () => target.GetGameObject().GetComponent<Renderer>().material.color,
                                    x => target.GetGameObject().GetComponent<Renderer>().material.color = x, 
                                    (Color)item.data, 
                                    Time
                                );
                                handled = true;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;	                    
                }
	            
	            // When no colour tween was made, only the keys position, rotation and scale are
	            // tweened; any other key is logged and skipped.
	            if(!handled)
				{
	                
	                if(item.key.ToLower() != "position" && item.key.ToLower() != "rotation" && item.key.ToLower() != "scale")
	                {
	                    Debug.Log("UNHANDLED MORPH PROPERTY: " + target.GetType().ToString() + "::" + item.key);
	
	                    continue;
	                }
	                else { 
	                    switch (item.key) {
	                        case "position":
	                            currentTween = DOTween.To(
	                                () => target.gameObject.transform.position, 
	                                x => target.gameObject.transform.position = x, 
	                                (Vector3)item.data, 
	                                Time
	                            );
	                            break;
	                        case "rotation":
	                            // The end value is given as Euler angles for the rotation tween.
	                            currentTween = DOTween.To(
	                                () => target.gameObject.transform.rotation, 
	                                x => target.gameObject.transform.rotation = x, 
	                                (Vector3)item.data, 
	                                Time
	                            );
	                            break;
	                        case "scale":
	                            currentTween = DOTween.To(
	                                () => target.gameObject.transform.localScale,
	                                x => target.gameObject.transform.localScale = x,
	                                (Vector3)item.data,
	                                Time
	                            );
	                            break;
	                        default:
	                            break;
	                    }
	                }
				}
			}
        }
        
        
    }
}
