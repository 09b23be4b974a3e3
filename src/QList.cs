using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using SolbeRio;

/// <summary>
/// The cue list: the services and syncpoints built from a cue-list text, and the one place that
/// runs a syncpoint, hiding the one executed before it.
/// </summary>
public class QList : MonoBehaviour
{
    public const string NAME = "QList";

    public List<Syncpoint> syncpoints = new List<Syncpoint>();

    // group sizes for the operator's list, from "chunks"
    public List<int> chunkSizes = new List<int>();

    public int lastExecutedSyncpoint;

    public bool IsLoaded { get; private set; }

    public ServiceManager ServiceManager { get; private set; }

    // the syncpoint executed last and the coroutine running it
    private Syncpoint shown;
    private Coroutine running;

    /// <summary>
    /// Builds the services, then each syncpoint in order with its modules. Text that does not parse
    /// is logged and leaves the list empty and not loaded.
    /// </summary>
    public void Initialize(string json)
    {
        JSONNode root;
        try
        {
            root = JSON.Parse(json);
        }
        catch (System.Exception e)
        {
            Debug.Log("QList: cannot read the cue list: " + e.Message);
            return;
        }

        ServiceManager = new ServiceManager(this, root["services"].AsArray);

        foreach (JSONNode sp in root["syncpoints"].AsArray)
        {
            Syncpoint syncpoint = new Syncpoint(sp["label"]);
            syncpoints.Add(syncpoint);
            syncpoint.Load(sp["modules"].AsArray);
        }

        foreach (JSONNode size in root["chunks"].AsArray)
        {
            chunkSizes.Add(size.AsInt);
        }
        if (chunkSizes.Count == 0)
        {
            chunkSizes.Add(syncpoints.Count);
        }

        RelinkGoToQViruses();
        IsLoaded = true;
    }

    public List<Syncpoint> GetSyncpoints()
    {
        return syncpoints;
    }

    public int GetSyncpointIndexByLabel(string label)
    {
        return syncpoints.FindIndex(s => s.label == label);
    }

    public Module GetModuleByID(string id)
    {
        foreach (Syncpoint s in syncpoints)
        {
            foreach (Module m in s.modules)
            {
                if (m.Id == id)
                {
                    return m;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Links each syncpoint again to the Virus module it holds, so IsP2P and P2PTargetCount follow
    /// that module's NumberOfTargets.
    /// </summary>
    public void RelinkGoToQViruses()
    {
        foreach (Syncpoint s in syncpoints)
        {
            s.LinkVirus();
        }
    }

    public void Execute(int index)
    {
        if (index < 0 || index >= syncpoints.Count)
        {
            Debug.Log(string.Format("No syncpoint {0} in a list of {1}", index, syncpoints.Count));
            return;
        }

        if (running != null)
        {
            StopCoroutine(running);
        }
        if (shown != null)
        {
            shown.Hide();
        }

        lastExecutedSyncpoint = index;
        shown = syncpoints[index];
        shown.Enable();
        running = StartCoroutine(shown.Execute());
    }

    public void disableSyncpoints()
    {
        if (running != null)
        {
            StopCoroutine(running);
        }
        foreach (Syncpoint s in syncpoints)
        {
            s.Hide();
        }
    }

    /// <summary>
    /// Hides every syncpoint and stops the services.
    /// </summary>
    public void reset()
    {
        disableSyncpoints();
        if (ServiceManager != null)
        {
            ServiceManager.Stop();
        }
    }
}
