// Stand-in for the game engine (UnityEngine): only the members the game's scripts call, with the
// engine behaviour they rely on. Scenes are laid out by the host (see Host), not read from files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            // instantiateInWorldSpace is ignored here, since there are no positions to keep.
            GameObject clone = original.Clone(parent);
            clone.name = original.name + "(Clone)";
            foreach (Component c in clone.GetComponentsInTree()) Host.Awake(c);
            return clone;
        }

        /// <summary>
        /// Destruction happens at once, whereas Unity's Destroy waits until the end of the current
        /// frame's update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.SetParent(null);
                Host.roots.Remove(go);
                foreach (Component c in go.GetComponentsInTree()) { c.destroyed = true; c.gameObject.destroyed = true; }
            }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.roots.Add(this);
        }

        /// <summary>
        /// Only sets the flag, whereas Unity also calls OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            // As the engine's serializer does, a public list field is never left null.
            foreach (FieldInfo f in typeof(T).GetFields())
                if (f.GetValue(component) == null && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(component, Activator.CreateInstance(f.FieldType));
            components.Add(component);
            // Awake runs at once even on an inactive object, which Unity leaves until the object
            // is activated. The same holds for the copies that Instantiate makes.
            Host.Awake(component);
            return component;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            foreach (Transform child in transform)
                if (found == null) found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        /// <summary>Finds an active object by name, or by a path of names such as "Footer/Shop/Text".</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in Host.Live())
            {
                if (go.name != path[0]) continue;
                Transform t = go.transform;
                for (int i = 1; i < path.Length && t != null; i++)
                {
                    t = t.Find(path[i]);
                    if (t != null && !t.gameObject.activeSelf) t = null;
                }
                if (t != null) return t.gameObject;
            }
            return null;
        }

        internal IEnumerable<Component> GetComponentsInTree() =>
            components.Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInTree()));

        internal GameObject Clone(Transform parent)
        {
            GameObject clone = new GameObject(name) { activeSelf = activeSelf };
            foreach (Component c in components.Where(c => !(c is Transform))) clone.components.Add(c.CloneTo(clone));
            clone.transform.SetParent(parent);
            foreach (Transform child in transform) child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        // Copies the field values, giving the copy its own lists and events.
        internal Component CloneTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            for (Type t = GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    if (value is Events.UnityEvent e) f.SetValue(copy, e.Copy());
                    else if (value is IList list && !(value is Array)) f.SetValue(copy, Activator.CreateInstance(value.GetType(), list));
                }
            return copy;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            if (newParent == null) return;
            newParent.children.Add(this);
            Host.roots.Remove(gameObject);
        }

        /// <summary>Finds a child by name, active or not.</summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        // Over a copy, so that a script may destroy children while it walks them, as in the engine.
        public List<Transform>.Enumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the coroutine through at once.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Unity runs up to the first yield and resumes on later frames, so any wait yielded
            // here takes no time. Unity also returns a Coroutine, which this does not.
            while (routine.MoveNext()) { }
        }
    }

    public class AudioClip : Object { }

    public class Sprite : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Makes no sound, and isPlaying stays true until Stop, whereas Unity's turns false once
        /// the clip ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
    }

    public enum KeyCode { Escape }

    public enum SystemLanguage { English, Turkish, Unknown }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }

        /// <summary>
        /// Only Turkish and English are told apart, from the process's UI culture; every other
        /// language gives Unknown, unlike Unity's full list.
        /// </summary>
        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "tr" => SystemLanguage.Turkish,
            "en" => SystemLanguage.English,
            _ => SystemLanguage.Unknown
        };

        /// <summary>
        /// Sets the flag that Example's command loop checks, instead of closing the application.
        /// </summary>
        public static void Quit() => Host.quit = true;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error rather than to Unity's console and log file.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also writes public properties and dictionaries, which Unity's JsonUtility
        /// skips.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default; // as the engine's: no JSON, no object
            // Unlike Unity's JsonUtility, this also reads a top-level array and public properties.
            T result = JsonConvert.DeserializeObject<T>(json);
            FillLists(result);
            return result;
        }

        // As the engine's serializer does, a list or array field never comes back null.
        static void FillLists(object obj)
        {
            if (obj == null || obj is string || obj.GetType().IsPrimitive) return;
            if (obj is IEnumerable items) { foreach (object item in items) FillLists(item); return; }
            foreach (FieldInfo f in obj.GetType().GetFields())
            {
                if (f.GetValue(obj) == null && f.FieldType.IsArray)
                    f.SetValue(obj, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.GetValue(obj) == null && typeof(IList).IsAssignableFrom(f.FieldType))
                    f.SetValue(obj, Activator.CreateInstance(f.FieldType));
                FillLists(f.GetValue(obj));
            }
        }
    }

    /// <summary>
    /// The host's part, which the engine itself does: the scenes' layouts, the frame loop, clicks
    /// and keys. Everything a frame runs, runs on one thread, and task continuations run at once.
    /// </summary>
    public static class Host
    {
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static bool quit;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static string pendingScene;
        static readonly TaskScheduler inline = new InlineScheduler();

        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>Drops every scene object, kept ones too, and sets the data folders.</summary>
        public static void Reset(string persistentDataPath, string streamingAssetsPath)
        {
            foreach (GameObject go in roots.ToList()) Object.Destroy(go);
            Application.persistentDataPath = persistentDataPath;
            Application.streamingAssetsPath = streamingAssetsPath;
            pendingScene = null;
            quit = false;
            SceneManager.Reset();
        }

        /// <summary>Takes the object out of the scene: a prefab, for scripts to instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            roots.Remove(go);
            return go;
        }

        /// <summary>Runs the input, then a frame: scene loads, Start once, Update.</summary>
        public static void Frame(Action input = null)
        {
            Task task = Task.Factory.StartNew(() =>
            {
                input?.Invoke();
                LoadPending();
                foreach (MonoBehaviour b in Behaviours()) Call(b, "Update");
                keysDown.Clear();
                LoadPending();
            }, CancellationToken.None, TaskCreationOptions.None, inline);
            if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
        }

        /// <summary>Selects the object in the event system and invokes its button, if it is interactable.</summary>
        public static void Click(GameObject go) => Frame(() =>
        {
            UI.Button button = go.GetComponent<UI.Button>();
            if (!button.interactable) return;
            EventSystems.EventSystem.current.currentSelectedGameObject = go;
            button.onClick.Invoke();
        });

        public static void Press(KeyCode key)
        {
            keysDown.Add(key);
            Frame();
        }

        /// <summary>Every active scene object, parents before children.</summary>
        public static IEnumerable<GameObject> Live() => roots.ToList().SelectMany(Tree);

        static IEnumerable<GameObject> Tree(GameObject go) =>
            go.activeSelf ? new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Tree(t.gameObject))) : Enumerable.Empty<GameObject>();

        static void LoadPending()
        {
            while (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject go in roots.Where(r => !r.kept).ToList()) Object.Destroy(go);
                SceneManager.active = new Scene(scene);
                scenes[scene]();
                SceneManager.RaiseSceneLoaded();
            }
            List<MonoBehaviour> starting;
            while ((starting = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (MonoBehaviour b in starting)
                {
                    b.started = true;
                    Call(b, "Start");
                }
        }

        static List<MonoBehaviour> Behaviours() =>
            Live().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => !b.destroyed).ToList();

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour) Call(c, "Awake");
        }

        static void Call(Component c, string method)
        {
            if (c.destroyed) return;
            try
            {
                c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        sealed class InlineScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task)
            {
                TryExecuteTask(task);
                if (task.IsFaulted) Debug.LogError(task.Exception.InnerException);
            }

            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
        }
    }
}
