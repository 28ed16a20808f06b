// Stand-in for the engine's UI, events, scene manager, event system and web request names that
// the game's scripts call (UnityEngine.UI, .Events, .SceneManagement, .EventSystems, .Networking).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList()) call();
        }

        internal UnityEvent Copy()
        {
            UnityEvent copy = (UnityEvent)MemberwiseClone();
            copy.listeners = new List<UnityAction>(listeners);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class InputField : Component
    {
        public string text = "";
    }

    public class Button : Component
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();
        public GameObject currentSelectedGameObject;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; }
        /// <summary>The number before the scene's name: 02_Start is 2.</summary>
        public int buildIndex => int.Parse(name.Split('_')[0]);
        internal Scene(string name) { this.name = name; }
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Loads the scene in place of the current one once the running frame step ends.</summary>
        public static void LoadScene(string sceneName) => Host.pendingScene = sceneName;

        public static void LoadScene(int sceneBuildIndex)
        {
            string scene = Host.scenes.Keys.FirstOrDefault(n => new Scene(n).buildIndex == sceneBuildIndex);
            if (scene == null) Debug.LogError("No scene with build index " + sceneBuildIndex);
            else LoadScene(scene);
        }

        internal static void Reset() => sceneLoaded = null;

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(active, LoadSceneMode.Single);
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Reads a file:// address; nothing goes out on the network.</summary>
    public class WWW
    {
        public byte[] bytes { get; }
        public WWW(string url) { bytes = File.ReadAllBytes(new System.Uri(url).LocalPath); }
    }
}
