// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject, their life cycle messages and coroutines. No editor, no renderer: it only keeps the state src/ reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool destroyed;

        public virtual string name { get => m_Name; set => m_Name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj)
        {
            if (obj) Host.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyHierarchy();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child's whole root hierarchy is marked kept here, while Unity warns that
            // DontDestroyOnLoad works only for root objects and does not keep a child.
            if (go) go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Serialization.Instantiate(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serialization.Instantiate(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
            => (T)Serialization.Instantiate(original, parent, true, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
            => GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true, keptOnLoad;
        private bool m_IsActive = true;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
            components.Add(new Transform { gameObject = this });
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => m_IsActive;
        public bool activeInHierarchy => inScene && !destroyed && m_IsActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Any string just compares here, unlike Unity, which reports an error for a tag not
        /// defined in the project's tag list.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_IsActive == value) return;
            bool was = activeInHierarchy;
            m_IsActive = value;
            if (was != activeInHierarchy) Lifecycle.Activation(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 == typeof(RectTransform)) transform.ToRectTransform();
                else if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serialization.FillDefaults(c, 0);
            components.Add(c);
            if (activeInHierarchy) Lifecycle.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A message that no MonoBehaviour handles is silently ignored in this stub, while
            // Unity by default logs an error that the message has no receiver.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour) Lifecycle.Send(c, methodName, value);
        }

        internal void RemoveComponent(Component c)
        {
            // Removing a Transform throws here, unlike Unity, which logs an error and leaves the
            // Transform in place.
            if (c is Transform) throw new InvalidOperationException("Can't remove Transform");
            if (activeInHierarchy) Lifecycle.Deactivate(c);
            if (c.awoken) Lifecycle.Send(c, "OnDestroy");
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            if (activeInHierarchy) Lifecycle.Activation(this, false);
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (var c in components.Where(c => c.awoken).ToArray()) Lifecycle.Send(c, "OnDestroy");
            transform.SetParent(null, false);
            scene.Remove(this);
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
        }
    }

    public class Component : Object
    {
        internal bool awoken, enableCalled, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!gameObject.activeInHierarchy || !awoken) return;
                if (value) Lifecycle.Enable(this);
                else Lifecycle.Deactivate(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // On an inactive object the first Step stops the routine before it runs and a
            // Coroutine is still returned, while Unity logs an error and returns null.
            var co = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            // No Awake or OnEnable is sent to the new object in this stub, while Unity sends both
            // from CreateInstance.
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so, 0);
            return so;
        }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public class WaitWhile : YieldInstruction { internal Func<bool> predicate; public WaitWhile(Func<bool> predicate) { this.predicate = predicate; } }
    public class WaitUntil : YieldInstruction { internal Func<bool> predicate; public WaitUntil(Func<bool> predicate) { this.predicate = predicate; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal readonly int startFrame = Time.frameCount;
        private Func<bool> ready = () => true;

        internal void Stop() { done = true; Host.coroutines.Remove(this); }

        // Runs the routine until its next wait; called once at start and then each frame after Update.
        internal void Step()
        {
            if (done || !ready()) return;
            if (!owner || !owner.gameObject.activeInHierarchy || !routine.MoveNext()) { Stop(); return; }
            switch (routine.Current)
            {
                case WaitForSeconds w: float until = Time.time + w.seconds; ready = () => Time.time >= until; break;
                case WaitWhile w: ready = () => !w.predicate(); break;
                case WaitUntil w: ready = w.predicate; break;
                // A yielded Coroutine falls here and resumes on the next frame, unlike Unity,
                // which waits until the yielded coroutine has finished.
                default: ready = () => true; break;
            }
        }
    }

    // Finds and calls the engine's messages (Awake, OnEnable, Start, Update...) by name, private and inherited ones too.
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        private static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            return cache[(type, name)] = found;
        }

        internal static object Send(Component c, string name, object arg = null)
        {
            var m = Find(c.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Awaken(Component c)
        {
            if (!c.awoken) { c.awoken = true; Send(c, "Awake"); }
            if (!c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c.enableCalled) return;
            c.enableCalled = true;
            Send(c, "OnEnable");
        }

        internal static void Deactivate(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Send(c, "OnDisable");
        }

        // Calls Awake/OnEnable (or OnDisable) down a hierarchy whose active state changed, stopping coroutines when it goes inactive.
        internal static void Activation(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (active) Awaken(c);
                else
                {
                    Deactivate(c);
                    Host.coroutines.Where(co => co.owner == (object)c).ToList().ForEach(co => co.Stop());
                }
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && !child.gameObject.destroyed) Activation(child.gameObject, active);
        }
    }
}
