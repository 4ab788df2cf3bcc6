// Stand-in for the Unity engine (UnityEngine): its objects, components, coroutines and the frame loop
// that runs the game's scripts. No rendering, sound or collisions; the host (example/) does the
// engine's part that scenes, prefabs, keyboard, mouse and physics triggers would do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's objects, components and frame loop in memory. Host.Frame runs Awake,
    /// Start, Update and coroutines, moves non-kinematic bodies, then sweeps destroyed objects and
    /// pending scene loads. Only the differences from Unity noted below matter when reading the
    /// tests.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal static readonly List<(Object target, float time)> doomed = new();

        /// <summary>False when null or destroyed.</summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>Destroys the object at the end of the frame, or t seconds of game time later.</summary>
        public static void Destroy(Object obj, float t = 0f) => doomed.Add((obj, Time.time + t));

        public static void DontDestroyOnLoad(Object target)
        {
            foreach (var t in (target as GameObject ?? ((Component)target).gameObject).Below<Transform>(false))
                t.gameObject.scene = "DontDestroyOnLoad";
        }

        internal static void Sweep()
        {
            foreach (var d in doomed.Where(d => d.time <= Time.time).ToList())
            {
                doomed.Remove(d);
                Kill(d.target);
            }
        }

        /// <summary>A component leaves its object; an object goes with its children and their components.</summary>
        internal static void Kill(Object target)
        {
            if (target is Component c)
            {
                c.destroyed = true;
                c.gameObject.comps.Remove(c);
                return;
            }
            var g = (GameObject)target;
            g.transform.parent?.children.Remove(g.transform);
            foreach (var o in g.Below<Transform>(false).Select(t => t.gameObject).ToList())
            {
                o.destroyed = true;
                Host.objects.Remove(o);
                o.comps.ForEach(k => k.destroyed = true);
            }
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> comps = new();
        internal string scene = SceneManager.building ?? SceneManager.active;
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            comps.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            comps.Add(c);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
        /// <summary>Itself first, then its children depth first; active objects only.</summary>
        public T GetComponentInChildren<T>() => activeInHierarchy ? Below<T>(true).FirstOrDefault() : default;
        internal IEnumerable<T> Below<T>(bool activeOnly) => activeOnly && !active ? Enumerable.Empty<T>()
            : comps.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.Below<T>(activeOnly)));

        /// <summary>
        /// Matches by plain name only; unlike Unity, a path with slashes is not resolved through
        /// the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Host.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => Host.objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        /// <summary>Calls the method of that name, private too, on each of the object's behaviours.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A method that no behaviour has is skipped silently here, where Unity's default
            // options log an error for a message with no receiver.
            foreach (var b in comps.OfType<MonoBehaviour>().ToList()) b.Call(methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the routine up to its first yield, then resumes it in later frames.</summary>
        public void StartCoroutine(IEnumerator routine) => Host.Step(this, routine);
        public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Call(methodName, null));

        internal object Call(string method, object arg)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return m?.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new();
        internal Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        /// <summary>Setting it keeps the world position and rotation.</summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                var p = position;
                var r = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        /// <summary>Rotates about its own axes.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>Turns the forward axis toward the target, keeping the world's up.</summary>
        public void LookAt(Transform target)
        {
            var d = System.Numerics.Vector3.Normalize(target.position - position);
            rotation = Quaternion.Euler(MathF.Asin(-d.Y) * Mathf.Rad2Deg, MathF.Atan2(d.X, d.Z) * Mathf.Rad2Deg, 0);
        }
    }

    /// <summary>The host's part of the engine: one call a frame, and a fresh world.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, Func<bool> ready)> routines = new();
        internal static bool inFrame;

        /// <summary>Runs one frame; false once the application has quit.</summary>
        public static bool Frame(float deltaTime = 1 / 60f)
        {
            if (Application.quit) return false;
            inFrame = true;
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToList();
            bool Runs(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;
            // Awake runs at the start of the next frame here, while Unity calls it as soon as an
            // active object or component is created.
            foreach (var b in live.Where(b => !b.awoken && Runs(b)))
            {
                b.awoken = true;
                b.Call("Awake", null);
            }
            foreach (var b in live.Where(b => b.enabled && !b.started && Runs(b)))
            {
                b.started = true;
                b.Call("Start", null);
            }
            foreach (var b in live.Where(b => b.enabled && b.started && Runs(b))) b.Call("Update", null);
            foreach (var r in routines.ToList())
            {
                if (r.owner.destroyed) routines.Remove(r);
                else if (r.owner.gameObject.activeInHierarchy && r.ready())
                {
                    routines.Remove(r);
                    Step(r.owner, r.routine);
                }
            }
            // Bodies move by their velocity once per frame with no gravity, unlike a Unity
            // Rigidbody, which uses gravity by default and moves in fixed steps.
            foreach (var body in objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps.OfType<Rigidbody>()).ToList())
                if (!body.isKinematic) body.transform.position += body.velocity * deltaTime;
            Normal.Realtime.Room.Relay();
            Object.Sweep();
            SceneManager.LoadPending();
            Input.EndFrame();
            inFrame = false;
            return !Application.quit;
        }

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }
            int frame = Time.frameCount;
            float until = Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0);
            Func<bool> ready = routine.Current is WaitForSeconds ? () => Time.time >= until : () => Time.frameCount > frame;
            routines.Add((owner, routine, ready));
        }

        /// <summary>Empties the world: objects, scenes, prefabs, rooms, input, time and settings.</summary>
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            Object.doomed.Clear();
            SceneManager.Reset();
            Normal.Realtime.Room.Reset();
            Input.held.Clear();
            Input.EndFrame();
            Time.time = 0;
            Time.frameCount = 0;
            Application.quit = false;
            QualitySettings.SetQualityLevel(0, true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
