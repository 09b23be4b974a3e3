// Stand-in for the engine's player loop, clock and log (UnityEngine.Time, UnityEngine.Debug), and
// the host's handle on them: the host builds a scene's objects, then calls Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static int frameCount;

        /// <summary>The name SceneManager.GetActiveScene() reports.</summary>
        public static string SceneName = "";

        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        /// <summary>Drops every object and restarts the clock (between tests).</summary>
        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            pendingDestroy.Clear();
            Time.time = 0;
            frameCount = 0;
            GUI.Reset();
            AudioSource.ResetMix();
            Popup.popup = null;
            Networking.NetworkManager.Reset();
            DG.Tweening.DOTween.Clear();
        }

        /// <summary>One frame after dt seconds: Start, FixedUpdate, Update, coroutines, invokes,
        /// tweens, OnGUI, then the destroys asked for during the frame.</summary>
        public static void Frame(float dt)
        {
            frameCount++;
            Time.time += dt;
            MonoBehaviour[] live = Live().ToArray();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Message(b, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
            // times per frame on its fixed timestep.
            foreach (MonoBehaviour b in live) if (Runs(b)) Message(b, "FixedUpdate");
            foreach (MonoBehaviour b in live) if (Runs(b)) Message(b, "Update");
            foreach (MonoBehaviour b in live) if (!b.destroyed && b.gameObject.activeInHierarchy) b.RunCoroutines();
            foreach (MonoBehaviour b in live) if (!b.destroyed && b.gameObject.activeInHierarchy) b.RunInvokes();
            Networking.NetworkManager.Pump();
            DG.Tweening.DOTween.Step(dt);
            AudioSource.MixFrame();
            GUI.BeginFrame();
            // OnGUI is called once per frame here; Unity calls it once per GUI event, at least for
            // layout and repaint.
            foreach (MonoBehaviour b in Live().ToArray()) if (Runs(b) && b.started) Message(b, "OnGUI");
            GUI.EndFrame();
            foreach (Object o in pendingDestroy.ToArray()) Object.DestroyImmediate(o);
            pendingDestroy.Clear();
        }

        /// <summary>Sends Quit to every script, as the engine does when the player stops.</summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent here; Unity goes on to call OnDisable and OnDestroy
            // as it unloads.
            foreach (MonoBehaviour b in Live().ToArray()) Message(b, "OnApplicationQuit");
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static IEnumerable<MonoBehaviour> Live()
        {
            return objects.Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        /// <summary>Calls the named message on the component, public or not, as the engine does.
        /// An exception is logged and the loop goes on.</summary>
        internal static object Message(Component target, string method, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), method, args.Length);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static MethodInfo FindMethod(Type type, string method, int argCount)
        {
            string key = type.FullName + "." + method + "/" + argCount;
            MethodInfo found;
            lock (methods)
            {
                if (methods.TryGetValue(key, out found)) return found;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == method && mi.GetParameters().Length == argCount);
                }
                methods[key] = found;
            }
            return found;
        }
    }

    internal static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        private static readonly object gate = new object();

        /// <summary>Every line the project logs, for the host and the tests to read.</summary>
        internal static event Action<string> Logged;

        private static void Write(string line)
        {
            lock (gate)
            {
                Console.WriteLine(line);
                if (Logged != null) Logged(line);
            }
        }

        public static void Log(object message)
        {
            Write("log: " + message);
        }

        public static void LogError(object message)
        {
            Write("error: " + message);
        }

        internal static void LogException(Exception exception)
        {
            Write("exception: " + exception);
        }
    }
}
