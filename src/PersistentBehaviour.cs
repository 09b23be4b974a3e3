using UnityEngine;

/// <summary>
/// Behavior for objects that will persist between scene changes. Objects with this 
/// behavior will be tagged "Persistent"
/// </summary>
public class PersistentBehaviour : MonoBehaviour
{
    void Start () 
    {
        // The tag is what lets ResetQList skip this object when it clears the scene.
        DontDestroyOnLoad (gameObject);
        gameObject.tag = "Persistent";
    }

    void Update () {
    }
}
