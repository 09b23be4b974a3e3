// Stand-in for the Vuforia AR library: VuforiaBehaviour, and a TrackableBehaviour whose tracking
// status the host sets, telling its registered handlers of each change.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class VuforiaBehaviour : Behaviour
    {
        private static VuforiaBehaviour instance;

        public static VuforiaBehaviour Instance
        {
            get
            {
                if (instance == null) instance = new GameObject("ARCamera").AddComponent<VuforiaBehaviour>();
                return instance;
            }
        }

        /// <summary>Whether the AR camera runs; a change is written on the log.</summary>
        public new bool enabled
        {
            get { return base.enabled; }
            set
            {
                if (value != base.enabled) Debug.Log("[ar] Vuforia " + (value ? "on" : "off"));
                base.enabled = value;
            }
        }

        private void Awake()
        {
            instance = this;
        }
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NOT_FOUND = -1,
            UNKNOWN = 0,
            DETECTED = 2,
            TRACKED = 3,
            EXTENDED_TRACKED = 4
        }

        private readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        private Status status = Status.UNKNOWN;

        /// <summary>
        /// Gives the object's name here, whereas Vuforia keeps the trackable's name apart from the
        /// object's, taken from its target data.
        /// </summary>
        public string TrackableName
        {
            get { return name; }
        }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return handlers.Remove(handler);
        }

        /// <summary>The host's tracking change.</summary>
        public void SetStatus(Status newStatus)
        {
            Status previous = status;
            status = newStatus;
            foreach (ITrackableEventHandler h in handlers.ToArray()) h.OnTrackableStateChanged(previous, newStatus);
        }
    }
}
