/*
 * Shows or hides a Vuforia target's child renderers, colliders and canvases as the target's
 * tracking status changes. Start looks up the TrackableBehaviour on the same GameObject and
 * registers this component as its handler, and OnDestroy unregisters it. If there is no
 * TrackableBehaviour, neither happens and no status callbacks arrive. OnTrackableStateChanged maps
 * each new status to OnTrackingFound or OnTrackingLost, and both are virtual so subclasses can
 * change what showing and hiding do.
 */
using UnityEngine;
using Vuforia;

public class DefaultTrackableEventHandler : MonoBehaviour,
ITrackableEventHandler
{
    #region PROTECTED_MEMBER_VARIABLES

    protected TrackableBehaviour mTrackableBehaviour;

    #endregion

    #region UNTIY_MONOBEHAVIOUR_METHODS

    protected virtual void Start()
    {
        // GetComponent returns null when no TrackableBehaviour is attached, and Unity's object
        // truth test below then skips registration.
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }

    protected virtual void OnDestroy()
    {
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }
    }
    #endregion // UNTIY_MONOBEHAVIOUR_METHODS

    #region PUBLIC_METHODS

    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
    public void OnTrackableStateChanged(
        TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus)
    {
        // DETECTED, TRACKED and EXTENDED_TRACKED all count as found, so a move from TRACKED to
        // EXTENDED_TRACKED still calls OnTrackingFound and the content stays shown.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
            OnTrackingFound();
        }
        else if (previousStatus == TrackableBehaviour.Status.TRACKED &&
                 newStatus == TrackableBehaviour.Status.NOT_FOUND)
        {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
            OnTrackingLost();
        }
        else
        {
            // Every other status also hides the content, including NOT_FOUND after DETECTED; this
            // branch differs from the one above only in not logging.
            OnTrackingLost();
        }
    }

    #endregion // PUBLIC_METHODS


    #region PROTECTED_METHODS

    protected virtual void OnTrackingFound()
    {
        // Passing true includes components on inactive children, so content under disabled
        // GameObjects is toggled too.
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
        Canvas[] canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Enable rendering:
        foreach (Renderer component in rendererComponents)
            component.enabled = true;

        // Enable colliders:
        foreach (Collider component in colliderComponents)
            component.enabled = true;

        // Enable canvas':
        foreach (Canvas component in canvasComponents)
            component.enabled = true;

    }


    protected virtual void OnTrackingLost()
    {
        Renderer[] rendererComponents = GetComponentsInChildren<Renderer>(true);
        Collider[] colliderComponents = GetComponentsInChildren<Collider>(true);
        Canvas[] canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Disable rendering:
        foreach (Renderer component in rendererComponents)
            component.enabled = false;

        // Disable colliders:
        foreach (Collider component in colliderComponents)
            component.enabled = false;

        // Disable canvas':
        foreach (Canvas component in canvasComponents)
            component.enabled = false;
    }

    #endregion // PROTECTED_METHODS
}
