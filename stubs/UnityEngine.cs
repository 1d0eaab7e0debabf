// Stand-in for the Unity engine's object model (UnityEngine): not the engine, only the members that
// src/ calls, plus FrameLoop, the small frame loop with which the example plays the engine's part.
// One static scene holds every GameObject; FrameLoop.Reset empties it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates UnityEngine's object model: one static list holds every GameObject, and FrameLoop
    /// plays the engine, waking, starting and updating behaviours by reflected method name and
    /// resuming coroutines each 0.02-second frame.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// True for any non-null reference, even after Destroy; Unity's operator also gives false
        /// for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        /// <summary>Takes the object and its children out of the scene; behaviours that woke get OnDestroy.</summary>
        public static void Destroy(GameObject obj)
        {
            // Runs at once, unlike Unity, which defers Destroy to the end of the frame.
            foreach (MonoBehaviour b in obj.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.awoken))
                FrameLoop.Call(b, "OnDestroy");
            foreach (Transform t in obj.GetComponentsInChildren<Transform>(true)) GameObject.scene.Remove(t.gameObject);
            obj.transform.parent?.children.Remove(obj.transform);
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Activating wakes the behaviours that were added while inactive.</summary>
        public void SetActive(bool value)
        {
            active = value;
            // Unlike Unity, no OnEnable or OnDisable is sent on either change.
            foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>()) b.Wake();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is MonoBehaviour b) b.Wake();
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components first, then its descendants'.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default;
        }

        /// <summary>Calls the method of that name, private too, on every behaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A name no behaviour defines is ignored here, unlike Unity, which by default logs
            // that the message has no receiver.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) FrameLoop.Call(b, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    /// <summary>A child keeps its local offset and rotation and follows its parent; scale stays local.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;

        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        /// <summary>
        /// Matches a direct child's name only; Unity also takes a path with slashes.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal void Wake()
        {
            if (awoken || !gameObject.activeInHierarchy) return;
            awoken = true;
            FrameLoop.Call(this, "Awake");
        }

        /// <summary>Runs the routine to its first yield at once; FrameLoop resumes it when due.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unlike Unity, the routine is not tied to this behaviour: deactivating or destroying
            // its object does not stop it.
            var c = new Coroutine { routine = routine };
            FrameLoop.Begin(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal float due;
        internal bool stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Stand-in only: the engine's frame. A frame is Start for behaviours not started yet,
    /// FixedUpdate, one physics step, Update, then the coroutines that are due; 0.02 s a frame.
    /// </summary>
    public static class FrameLoop
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>A new level: the last one's objects are destroyed as the engine unloads a scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.scene.Where(g => g.transform.parent == null).ToList()) Object.Destroy(g);
            coroutines.Clear();
            Gizmos.lines.Clear();
            Time.frameCount = 0;
            Random.rng = new System.Random(1);
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Photon.Pun.PhotonNetwork.OfflineMode = false;
            GameDirector.instance = null;
            LevelGenerator.Instance = null;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        public static void RunSeconds(float seconds) => Run((int)MathF.Round(seconds / Time.deltaTime));

        public static void Step()
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            Send("FixedUpdate");
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
                if (!rb.isKinematic) rb.Move(Time.fixedDeltaTime);
            Send("Update");
            foreach (Coroutine c in coroutines.ToList())
                if (!c.stopped && Time.time >= c.due - 1e-4f) Resume(c);
            coroutines.RemoveAll(c => c.stopped);
            Time.frameCount++;
        }

        static bool Runs(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy;

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>())
                if (b.started && Runs(b)) Call(b, message);
        }

        internal static void Begin(Coroutine c)
        {
            coroutines.Add(c);
            Resume(c);
        }

        static void Resume(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                c.stopped = true;
                return;
            }
            // Only WaitForSeconds delays; yielding a Coroutine resumes next frame here, while
            // Unity waits for that coroutine to finish.
            c.due = Time.time + (c.routine.Current is WaitForSeconds w ? w.seconds : Time.deltaTime);
        }

        /// <summary>The method found by name as the engine does: private, inherited or overridden.</summary>
        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return methods[(type, name)] = found;
        }

        internal static void Call(object target, string name, object value = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m != null) Invoke(m, target, m.GetParameters().Length == 0 ? null : new[] { value });
        }

        internal static void Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
