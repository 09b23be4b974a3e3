// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour): only what the project calls, run by Engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        // A destroyed object compares equal to null, as in the engine.
        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object ? this == (Object)other : (other == null && IsNull(this));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // Gives the bare name here, whereas Unity's ToString appends the object's type in
            // parentheses after the name.
            return name;
        }

        /// <summary>
        /// Only a GameObject can be copied here, and anything else throws, whereas Unity's
        /// Instantiate also takes a component, cloning its whole GameObject and returning the
        /// matching component of the copy.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            if (go == null) throw new ArgumentException("only GameObjects are instantiated here");
            return go.Clone();
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = (GameObject)Instantiate(original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) go.DestroyNow();
            else if (obj is Component) ((Component)obj).gameObject.RemoveComponent((Component)obj);
            else obj.destroyed = true;
        }

        /// <summary>
        /// The body is empty, so nothing is done here, whereas Unity keeps the target and its
        /// hierarchy alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Active objects (or components on them) of the type, as an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                else found.AddRange(go.components.Where(type.IsInstanceOfType).Cast<Object>());
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isPrefab;
        private bool active = true;
        private Transform ownTransform;

        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            ownTransform = new Transform();
            ownTransform.owner = this;
            components.Add(ownTransform);
            if (!prefab) Engine.objects.Add(this);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!isPrefab && was != activeInHierarchy) HierarchyActiveChanged();
        }

        private void HierarchyActiveChanged()
        {
            bool now = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                if (now) c.Awaken();
                else if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.active) child.gameObject.HierarchyActiveChanged();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            c.Attached();
            if (!isPrefab && activeInHierarchy) c.Awaken();
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour)
            {
                ((MonoBehaviour)c).StopAllCoroutines();
                Engine.Message(c, "OnDestroy");
            }
            c.destroyed = true;
            components.Remove(c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        /// <summary>
        /// Only an exact object name matches here, whereas Unity's Find also accepts a path such as
        /// "Parent/Child" through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.objects)
            {
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            }
            return null;
        }

        // A copy with fresh components of the same types and the prefab's stated values; their
        // Awake runs once all are added.
        internal GameObject Clone()
        {
            GameObject clone = new GameObject(name + "(Clone)");
            clone.active = false;
            clone.tag = tag;
            clone.transform.position = transform.position;
            clone.transform.rotation = transform.rotation;
            clone.transform.localScale = transform.localScale;
            foreach (Component c in components)
            {
                // Children are not copied, and each new component keeps its defaults apart from
                // the stated settings. Unity's Instantiate instead copies the whole hierarchy with
                // every serialized value.
                if (!(c is Transform)) clone.AddComponent(c.GetType()).Take(c.settings);
            }
            clone.SetActive(active);
            return clone;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    ((MonoBehaviour)c).StopAllCoroutines();
                    if (c.awoken) Engine.Message(c, "OnDestroy");
                }
                c.destroyed = true;
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        // property values a prefab's text states for this component, as "name=value"
        internal string[] settings = new string[0];

        internal void Take(string[] values)
        {
            foreach (string[] kv in values.Select(v => v.Split('=')))
            {
                PropertyInfo p = GetType().GetProperty(kv[0]);
                p.SetValue(this, Convert.ChangeType(kv[1], p.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual void Attached()
        {
        }

        internal virtual void Awaken()
        {
            if (awoken) return;
            awoken = true;
            Engine.Message(this, "Awake");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>
        /// These are plain stored values with no local or world space. Moving a parent leaves its
        /// children where they are, whereas in Unity a child's world position, rotation and scale
        /// follow its parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>One running enumerator and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator routine;
        internal readonly MonoBehaviour owner;
        internal bool done;
        private int resumeFrame;
        private float resumeTime;
        private WWW waitWww;
        private Coroutine waitChild;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready
        {
            get
            {
                if (waitChild != null) return waitChild.done;
                if (waitWww != null) return waitWww.isDone;
                return Engine.frameCount >= resumeFrame && Time.time >= resumeTime;
            }
        }

        internal void Step()
        {
            waitChild = null;
            waitWww = null;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                owner.coroutines.Remove(this);
                return;
            }
            // stopped from inside its own step: it ends here, at its yield
            if (done) return;
            object y = routine.Current;
            resumeFrame = Engine.frameCount + 1;
            resumeTime = 0;
            if (y is WaitForSeconds) resumeTime = Time.time + ((WaitForSeconds)y).seconds;
            else if (y is WWW) waitWww = (WWW)y;
            else if (y is Coroutine) waitChild = (Coroutine)y;
            else if (y is IEnumerator) waitChild = owner.StartCoroutine((IEnumerator)y);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invokes = new List<Invocation>();
        internal bool started;

        internal class Invocation
        {
            public string method;
            public float next;
            public float rate;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.done = true;
            coroutines.Clear();
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new Invocation { method = methodName, next = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }

        internal void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready) c.Step();
            }
        }

        internal void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (Time.time < i.next || !invokes.Contains(i)) continue;
                i.next = i.rate > 0 ? i.next + i.rate : float.MaxValue;
                Engine.Message(this, i.method);
            }
        }
    }
}
