// Stand-in for the Unity engine (UnityEngine): only the members that src/ calls, plus the Engine
// class through which the host (example/) registers scenes and runs frames. Objects, components,
// Awake/Start/Update and coroutines behave as in the engine; audio and animation only log.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        /// <summary>Clones the object with its children and components; references that point
        /// inside the original point at the clone's own parts.</summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = source.Copy(map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    // Every instance field is copied, private and non-serialized ones included,
                    // and UnityEvents keep their runtime listeners re-aimed at the clone's parts;
                    // Unity copies only serialized fields, so a clone there loses listeners added
                    // with AddListener and its other fields start from their initializers.
                    for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(pair.Value, Remap(f.GetValue(from), map));
                }
            }
            clone.transform.SetParent(parent);
            Engine.Wake(clone);
            return (Object)map[original];
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out object mapped))
                return mapped;
            return value is UnityEvent e ? e.Repoint(map) : value;
        }

        /// <summary>Destroys a GameObject at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject is destroyed; passing a component does nothing here, whereas Unity
            // removes that component from its object.
            if (obj is GameObject go)
                Engine.doomed.Add(go);
        }

        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.roots.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// No OnEnable or OnDisable is called on a change here, unlike Unity; turning an object on
        /// only gives Awake to behaviours that have not had it.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value)
                Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public static GameObject FindWithTag(string tag)
        {
            // Any tag is accepted and one that no active object carries gives null; Unity throws
            // for a tag that is not defined in the project.
            return Engine.All().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        internal GameObject Copy(Dictionary<object, object> map)
        {
            // The clone keeps the original's name here, while Unity appends "(Clone)" to the name
            // of an instantiated object.
            var clone = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            map[this] = clone;
            map[transform] = clone.transform;
            foreach (Component c in components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in transform)
                child.gameObject.Copy(map).transform.SetParent(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; as in the engine, only the main
        /// thread may start one.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing here, while Unity returns a Coroutine handle that StopCoroutine
            // accepts.
            if (Environment.CurrentManagedThreadId != Engine.mainThread)
                throw new InvalidOperationException("StartCoroutine can only be called from the main thread.");
            Engine.Step(new Engine.Routine { owner = this, steps = routine });
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            if (parent != null) parent.children.Remove(this); else Engine.roots.Remove(gameObject);
            parent = newParent;
            if (parent != null) parent.children.Add(this); else Engine.roots.Add(gameObject);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    /// <summary>Only the size that GameController sets; a plain component here.</summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0, 0);
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
    }

    public class Sprite : Object { }
    public class GUISkin : Object { }
    public class GUIStyle { }

    public class AudioClip : Object { }

    public enum AudioType { MPEG, AUDIOQUEUE }

    /// <summary>Plays nothing: a played clip counts as playing for a short while, then stops.</summary>
    public class AudioSource : Behaviour
    {
        private DateTime playingUntil;
        public AudioClip clip;
        public bool isPlaying { get { return DateTime.Now < playingUntil; } }

        public void Play()
        {
            Debug.Log("AudioSource.Play " + clip);
            // The clip counts as playing for 1.5 seconds whatever its length; Unity plays it for
            // its real length.
            playingUntil = DateTime.Now.AddSeconds(1.5);
        }

        public void Stop()
        {
            Debug.Log("AudioSource.Stop " + clip);
            playingUntil = DateTime.MinValue;
        }
    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string trigger) { Debug.Log("Animator " + name + ": " + trigger); }
    }

    /// <summary>The player log goes to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("ERROR: " + message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    /// <summary>Settings: UNITY_PERSISTENT_DATA_PATH and UNITY_INTERNET_REACHABILITY.</summary>
    public static class Application
    {
        public static string persistentDataPath
        {
            get { return Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? "persistent"); }
        }

        public static NetworkReachability internetReachability
        {
            get { return Enum.Parse<NetworkReachability>(Environment.GetEnvironmentVariable("UNITY_INTERNET_REACHABILITY") ?? "ReachableViaLocalAreaNetwork"); }
        }

        /// <summary>
        /// Only logs; Unity opens the URL in the device's browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.json, written on every change.</summary>
    public static class PlayerPrefs
    {
        private static readonly object guard = new object();
        private static Dictionary<string, int> values;

        private static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                    values = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, int>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, int>();
                return values;
            }
        }

        public static bool HasKey(string key) { lock (guard) return Values.ContainsKey(key); }

        public static int GetInt(string key) { lock (guard) return Values.TryGetValue(key, out int v) ? v : 0; }

        public static void SetInt(string key, int value)
        {
            lock (guard)
            {
                Values[key] = value;
                Directory.CreateDirectory(Application.persistentDataPath);
                // Writing the file on every change differs from Unity, which saves PlayerPrefs on
                // quit or on PlayerPrefs.Save; only int values exist in this stub.
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
            }
        }
    }

    /// <summary>Public fields only, and text other than ASCII written as it is, as the engine's
    /// serializer; System.Text.Json does the work.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions plain = Options(false), pretty = Options(true);

        private static JsonSerializerOptions Options(bool indented)
        {
            return new JsonSerializerOptions { IncludeFields = true, WriteIndented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } } };
        }

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo f && f.IsPublic))
                    info.Properties.RemoveAt(i);
            if (info.Type.GetConstructor(Type.EmptyTypes) == null)
                info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(info.Type);
        }

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, plain); }

        public static string ToJson(object obj, bool prettyPrint) { return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain); }
    }

    /// <summary>What a coroutine may wait on: it resumes once keepWaiting is false.</summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly DateTime until;
        public WaitForSecondsRealtime(float time) { until = DateTime.Now.AddSeconds(time); }
        public override bool keepWaiting { get { return DateTime.Now < until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    /// <summary>The host's side: scenes registered by name, and the frame loop.</summary>
    public static class Engine
    {
        internal class Routine { public MonoBehaviour owner; public IEnumerator steps; public CustomYieldInstruction wait; }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        /// <summary>The main thread's context, as in the engine: what is posted to it runs in the next frame.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback d, object state) { posted.Enqueue(() => d(state)); }
        }

        private static readonly MainThreadContext context = new MainThreadContext();
        internal static int mainThread = Environment.CurrentManagedThreadId;
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static string nextScene;

        public static IEnumerable<GameObject> Roots { get { return roots.ToList(); } }

        public static void AddScene(string name, Action build) { scenes[name] = build; }

        internal static void LoadScene(string name) { nextScene = name; }

        internal static IEnumerable<GameObject> All()
        {
            var stack = new Stack<GameObject>(Enumerable.Reverse(Roots));
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                yield return go;
                foreach (Transform child in Enumerable.Reverse(go.transform.children.ToList()))
                    stack.Push(child.gameObject);
            }
        }

        /// <summary>One frame: a requested scene replaces the old, then Start, Update, the
        /// coroutines whose wait is over, and the destroys of the frame.</summary>
        public static void Frame()
        {
            mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            if (nextScene != null)
            {
                string name = nextScene;
                nextScene = null;
                foreach (GameObject go in All())
                    go.destroyed = true;
                roots.Clear();
                scenes[name]();
                foreach (GameObject go in Roots)
                    Wake(go);
            }
            List<MonoBehaviour> live = All().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList();
            // Start and Update run for every behaviour on an active object, even one whose enabled
            // is false, whereas Unity skips disabled behaviours.
            foreach (MonoBehaviour b in live.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(b => b.gameObject.activeInHierarchy))
                Call(b, "Update");
            while (context.posted.TryDequeue(out Action posted))
                posted();
            foreach (Routine r in routines.ToList())
            {
                if (!r.owner.gameObject.activeInHierarchy)
                    routines.Remove(r);
                else if (r.wait == null || !r.wait.keepWaiting)
                    Step(r);
            }
            foreach (GameObject go in doomed)
            {
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else roots.Remove(go);
            }
            doomed.Clear();
        }

        internal static void Step(Routine r)
        {
            routines.Remove(r);
            try
            {
                if (!r.steps.MoveNext())
                    return;
                // Any yield that is not a CustomYieldInstruction, null or a nested IEnumerator
                // alike, resumes on the next frame; Unity runs a yielded IEnumerator as a nested
                // coroutine to its end first.
                r.wait = r.steps.Current as CustomYieldInstruction;
                routines.Add(r);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>Awake for each active behaviour under go that has not had it yet.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>().Where(b => !b.awoken))
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (Transform child in go.transform)
                Wake(child.gameObject);
        }

        private static void Call(MonoBehaviour b, string method)
        {
            try
            {
                b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Replaces the scene on the next frame with the one the host registered.</summary>
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Only so that the namespace that src/ imports exists.</summary>
    public class EventSystem { }
}
