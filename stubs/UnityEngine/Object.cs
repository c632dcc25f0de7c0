// A plain stand-in for the Unity engine: objects, components, lifecycle, coroutines, frames and
// scenes, written from what the game's scripts call. No rendering and no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        // Every component of the loaded scene, in the order added; holding keeps Awake back.
        internal static List<Component> all = new List<Component>();
        internal static bool holding;

        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            all.Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();

        /// Clones the original's whole hierarchy, public fields copied, inner references pointed
        /// at their copies.
        public static T Instantiate<T>(T original) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            bool held = holding;
            holding = true;
            Clone(((Component)(Object)original).transform, copies);
            foreach (var pair in copies.Where(p => p.Key is Component))
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var value = field.GetValue(pair.Key);
                    // Only public fields are copied, and an array or list is shared with the
                    // original, whereas Unity copies serialized fields (private ones marked
                    // SerializeField included) and gives the clone its own arrays and lists.
                    field.SetValue(pair.Value, value is Object o && copies.TryGetValue(o, out var copy) ? copy : value);
                }
            holding = held;
            if (!held)
                AwakePending();
            return (T)copies[original];
        }

        static GameObject Clone(Transform original, Dictionary<Object, Object> copies)
        {
            var source = original.gameObject;
            var copy = new GameObject(source.name, source.components.Select(c => c.GetType()).ToArray());
            copy.activeSelf = source.activeSelf;
            copies[source] = copy;
            for (int i = 0; i < source.components.Count; i++)
                copies[source.components[i]] = copy.components[i];
            foreach (var child in original.children)
                Clone(child, copies).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal static void AwakePending()
        {
            foreach (var c in all.ToArray())
                if (!c.awoken && c.gameObject.activeInHierarchy)
                    c.Activated();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            if (!value)
                Coroutine.running.RemoveAll(c => !c.owner.gameObject.activeInHierarchy);
            else if (!holding)
                foreach (var c in GetComponentsInChildren<Component>())
                    c.Activated();
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            all.Add(c);
            if (!holding && activeInHierarchy)
                c.Activated();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy)
                return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// Called each time its GameObject becomes active in hierarchy: Awake the first time.
        internal virtual void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
        }

        internal object Send(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Coroutine.running.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Send(methodName));

        public void StopCoroutine(Coroutine routine) => Coroutine.running.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal static List<Coroutine> running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        float resumeAt;
        int frame;

        internal bool Due => Time.frameCount > frame && Time.time >= resumeAt - 0.0001f;

        internal void Advance()
        {
            frame = Time.frameCount;
            if (!routine.MoveNext())
                running.Remove(this);
            else
                resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public sealed class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
        public static int frameCount;
    }

    public static class PlayerLoop
    {
        /// One frame: a pending scene load, then Starts, Updates and due coroutines.
        public static void Step(float deltaTime)
        {
            SceneManager.Build();
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in Object.all.OfType<MonoBehaviour>().ToArray())
                if (!b.started && b.enabled && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    b.Send("Start");
                }
            foreach (var b in Object.all.OfType<MonoBehaviour>().ToArray())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy)
                    b.Send("Update");
            foreach (var c in Coroutine.running.ToArray())
                if (Coroutine.running.Contains(c) && c.Due)
                    c.Advance();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get;
            private set;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var position = this.position;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
                this.position = position;
        }

        // Parents' rotation and scale are not applied.
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation
        {
            // Returns only the local rotation, whereas Unity's rotation combines the parents'
            // rotations.
            get => localRotation;
            set => localRotation = value;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Rect rect;

        public Vector2 anchoredPosition
        {
            // Taken as the local position with anchors and pivot ignored, unlike Unity.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal)
                rect.width = size;
            else
                rect.height = size;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pending;

        /// Stand-in only: a scene's content, built in code.
        public static void Register(string name, Action build) => scenes[name] = build;

        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void Build()
        {
            if (pending == null)
                return;
            foreach (var c in Object.all)
                c.destroyed = c.gameObject.destroyed = true;
            Object.all.Clear();
            Coroutine.running.Clear();
            Object.holding = true;
            scenes[pending]();
            pending = null;
            Object.holding = false;
            Object.AwakePending();
        }
    }
}
