using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

namespace SolbeRio
{
    /// <summary>
    /// One cue: its modules, each on its own object, run in order with their delays. A syncpoint
    /// holding a Virus module is sent peer to peer to that module's NumberOfTargets clients.
    /// </summary>
    public class Syncpoint
    {
        public string label;

        public List<Module> modules = new List<Module>();

        // the object that parents this syncpoint's modules
        public GameObject gameObject;

        public bool IsP2P { get; private set; }

        public int P2PTargetCount { get; private set; }

        public Syncpoint(string label)
        {
            this.label = label;
            gameObject = new GameObject(label);
        }

        /// <summary>
        /// Makes each module from its "type", on a copy of Prefabs/&lt;type&gt; when one exists.
        /// </summary>
        public void Load(JSONArray moduleList)
        {
            foreach (JSONNode json in moduleList)
            {
                string type = json["type"];
                System.Type moduleType = typeof(Module).Assembly.GetType(type ?? string.Empty);
                if (moduleType == null || !typeof(Module).IsAssignableFrom(moduleType))
                {
                    Debug.Log(string.Format("No module type {0} in syncpoint {1}", type, label));
                    continue;
                }

                GameObject prefab = Resources.Load("Prefabs/" + type) as GameObject;
                GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject(type);
                Module module = (Module)go.AddComponent(moduleType);
                modules.Add(module);
                module.Create(json.AsObject, gameObject, go);
            }
        }

        public void LinkVirus()
        {
            Virus virus = null;
            foreach (Module m in modules)
            {
                if (m is Virus)
                {
                    virus = (Virus)m;
                    break;
                }
            }
            IsP2P = virus != null;
            P2PTargetCount = IsP2P ? virus.parameters["NumberOfTargets"].AsInt : 0;
        }

        /// <summary>
        /// Shows again the module objects that a hide deactivated.
        /// </summary>
        public void Enable()
        {
            gameObject.SetActive(true);
            foreach (Module m in modules)
            {
                if (!m.IsActive())
                {
                    m.EnableWithoutTransitions();
                }
            }
        }

        public void Hide()
        {
            foreach (Module m in modules)
            {
                m.SetInvisible();
            }
        }

        /// <summary>
        /// After a first yield, starts each module on its own object after its preDelay, and the
        /// next one after this one's postDelay.
        /// </summary>
        public IEnumerator Execute()
        {
            yield return null;

            foreach (Module m in modules.ToArray())
            {
                if (m.Timings.Predelay > 0)
                {
                    yield return new WaitForSeconds(m.Timings.Predelay);
                }
                if (m.gameObject.activeInHierarchy)
                {
                    m.StartCoroutine(m.Execute());
                }
                if (m.Timings.Postdelay > 0)
                {
                    yield return new WaitForSeconds(m.Timings.Postdelay);
                }
            }
        }
    }
}
