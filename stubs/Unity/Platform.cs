// Stand-in for the Unity engine's services: Time on a simulated clock, Application (platform
// settable, data folder from NOVEL_DATA_DIR), PlayerPrefs kept in a file, Debug to the console,
// Input pressed by the host, Screen, Resources giving blank assets, and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }

        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; }
        internal static void Advance()
        {
            unscaledDeltaTime = 1f / Engine.FrameRate;
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        /// <summary>The editor on Linux unless a test sets another, so Android and iOS branches can run.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxEditor;
        public static bool isEditor { get { return platform == RuntimePlatform.LinuxEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The data folder: NOVEL_DATA_DIR, else a folder in the system's temp folder.</summary>
        public static string dataFolder
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("NOVEL_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "novel-data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string persistentDataPath { get { return Folder("persistent"); } }
        /// <summary>The project's StreamingAssets, which holds the folder of table files that TableBuild fills.</summary>
        public static string streamingAssetsPath { get { var p = Folder("StreamingAssets"); Directory.CreateDirectory(Path.Combine(p, "tables")); return p; } }
        static string Folder(string name) { var p = Path.Combine(dataFolder, name); Directory.CreateDirectory(p); return p; }

        /// <summary>Every URL that the game opened, newest last.</summary>
        public static readonly List<string> openedUrls = new List<string>();
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("[Application] OpenURL " + url); }

        public static bool quitRequested { get; private set; }
        /// <summary>The player closes once this frame is played; every behaviour hears OnApplicationQuit first.</summary>
        public static void Quit() { quitRequested = true; Debug.Log("[Application] Quit"); Engine.Quit(); }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, LogType type) { logMessageReceived?.Invoke(message, "", type); }

        internal static void Reset() { platform = RuntimePlatform.LinuxEditor; quitRequested = false; openedUrls.Clear(); targetFrameRate = -1; }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        static void Write(object message, LogType type)
        {
            if (!unityLogger.logEnabled) return;
            var text = message?.ToString() ?? "Null";
            Application.Log(text, type);
        }
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
    }

    /// <summary>Saved settings in one JSON file in the data folder, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.dataFolder, "PlayerPrefs.json"); } }
        static Dictionary<string, object> Values { get { if (values == null) Reload(); return values; } }

        internal static void Reload()
        {
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }
        public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
        static void Set(string key, object value) { Values[key] = value; Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && !(v is string) ? Convert.ToInt32(v) : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324 }

    public static class Input
    {
        static readonly HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>(), mouseHeld = new HashSet<int>();
        static readonly HashSet<int> pendingMouse = new HashSet<int>();

        /// <summary>The host presses a key: it is down during the next frame only; a mouse key clicks that button too.</summary>
        public static void Press(KeyCode key) { pending.Add(key); if (key >= KeyCode.Mouse0) Click(key - KeyCode.Mouse0); }
        /// <summary>The host clicks: the button goes down during the next frame and up the frame after.</summary>
        public static void Click(int button) { pendingMouse.Add(button); }

        internal static void Reset() { pending.Clear(); down.Clear(); mouseDown.Clear(); mouseUp.Clear(); mouseHeld.Clear(); pendingMouse.Clear(); gyro = new Gyroscope(); }
        internal static void BeginFrame()
        {
            down.Clear(); down.UnionWith(pending); pending.Clear();
            mouseUp.Clear(); mouseUp.UnionWith(mouseHeld); mouseHeld.Clear();
            mouseDown.Clear(); mouseDown.UnionWith(pendingMouse); mouseHeld.UnionWith(pendingMouse); pendingMouse.Clear();
        }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }
        public static bool GetMouseButtonUp(int button) { return mouseUp.Contains(button); }
        public static Vector3 mousePosition { get; set; }
        /// <summary>The device's gyroscope: still unless the host turns it.</summary>
        public static Gyroscope gyro { get; private set; } = new Gyroscope();
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRateUnbiased { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>The on-screen keyboard: shown only while the host says so.</summary>
    public static class TouchScreenKeyboard
    {
        public static bool visible { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 720, 1280);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        /// <summary>A blank asset of the asked type, the same one each time for a path.</summary>
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            var key = type.FullName + ":" + path;
            if (!loaded.TryGetValue(key, out var asset) || asset == null)
                loaded[key] = asset = Engine.BlankAsset(type, Path.GetFileName(path));
            return asset;
        }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool isLoaded { get { var h = handle; return h != 0 && SceneManager.loaded.Any(s => s.handle == h); } }
    }

    internal sealed class SceneLoad
    {
        public string name;
        public LoadSceneMode mode;
        public AsyncOperation operation;
    }

    /// <summary>
    /// Scenes are not written: a scene is one root object holding the game's component of the
    /// scene's name (and what its RequireComponent names); its serialized fields get blank placeholders.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<SceneLoad> loads = new List<SceneLoad>();
        static readonly Dictionary<int, List<GameObject>> roots = new Dictionary<int, List<GameObject>>();
        static int nextHandle;
        static Scene active;

        /// <summary>Per scene, the nodes under its "UI Root" that a scene file would hold and its code finds by name.</summary>
        static readonly Dictionary<string, string[]> nodes = new Dictionary<string, string[]>
        {
            { "ViewerScene", new[] { "Panel_Popup_50", "Panel_Menu", "Panel_Shop_15", "backgroundImage" } },
        };
        /// <summary>Per scene, the game's components that it holds on objects of their own at its top (the touch effect, which keeps itself across scenes).</summary>
        static readonly Dictionary<string, string[]> tops = new Dictionary<string, string[]>
        {
            { "LoadingScene", new[] { "TouchEffect" } },
        };
        /// <summary>The prefabs that the code looks for by name once shown, by the field that holds them.</summary>
        internal static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>
        {
            { "couponPopupPrefab", "Popup_Coupon" }, { "accountSelectPrefab", "Popup_DataSelect" },
            { "_episodeEndPopupPrefab", "Popup_EpisodeEnding" }, { "topPanelPrefab", "UI_NovelLobby_Top" },
        };
        /// <summary>The lengths that a scene file gives the arrays which the code indexes past the few blanks, by field.</summary>
        internal static readonly Dictionary<string, int> arrays = new Dictionary<string, int>
        {
            { "_branchPrefabList", 9 }, { "_eventPrefabList", 5 }, { "_MonologueNode", 10 },
        };
        static string Plain(string name) { return name.Replace(" ", "").Replace("_", "").ToLowerInvariant(); }

        internal static void Reset() { loaded.Clear(); loads.Clear(); roots.Clear(); active = default(Scene); }

        public static Scene GetActiveScene() { return active; }
        public static Scene GetSceneByName(string name) { return loaded.LastOrDefault(s => s.name == name); }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; active = scene; return true; }

        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        public static void LoadScene(string name, LoadSceneMode mode) { Queue(name, mode); }
        public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) { return Queue(name, mode).operation; }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (roots.TryGetValue(scene.handle, out var list))
                foreach (var go in list) Object.DestroyImmediate(go);
            roots.Remove(scene.handle);
            loaded.RemoveAll(s => s.handle == scene.handle);
            if (active.handle == scene.handle) active = loaded.LastOrDefault();
            Engine.Post(op.Complete);
            return op;
        }

        static SceneLoad Queue(string name, LoadSceneMode mode)
        {
            var load = new SceneLoad { name = name, mode = mode, operation = new AsyncOperation() };
            loads.Add(load);
            return load;
        }

        /// <summary>Loads that are let through become the scene at the end of the frame, in order.</summary>
        internal static void FinishLoads()
        {
            while (loads.Count > 0 && loads[0].operation.allowSceneActivation)
            {
                var load = loads[0];
                loads.RemoveAt(0);
                Open(load.name, load.mode);
                load.operation.Complete();
            }
        }

        /// <summary>Makes a scene now: the host's first scene, or a load that the frame loop lets through.</summary>
        public static void Open(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var type = Engine.ComponentType(name);
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.SceneObjects().Where(g => g.transform.parent == null && !g.keptOnLoad).ToList())
                    Object.DestroyImmediate(go);
                loaded.Clear(); roots.Clear();
            }
            var scene = new Scene { name = name, handle = ++nextHandle };
            loaded.Add(scene);
            if (mode == LoadSceneMode.Single) active = scene;
            var root = Engine.Blank(name, null);
            var uiRoot = Engine.Blank("UI Root", null);
            uiRoot.AddComponent<UIRoot>();
            foreach (var node in nodes.TryGetValue(name, out var list) ? list : new string[0]) Engine.Blank(node, uiRoot.transform);
            foreach (var top in tops.TryGetValue(name, out var own) ? own : new string[0]) Engine.Blank(top, null).AddComponent(Engine.ComponentType(top));
            roots[scene.handle] = new List<GameObject> { root, uiRoot };
            if (type == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded: no component of that name"); return; }
            // The scene's objects wake together once its fields hold the nodes named for them (its uiRoot).
            root.activeSelfValue = false;
            foreach (var t in Engine.SerializedFields(type).Select(f => f.FieldType).Where(t => t.Assembly == type.Assembly && typeof(Component).IsAssignableFrom(t)).Append(type))
                Engine.parts[t] = null;
            var component = root.AddComponent(type);
            foreach (var f in Engine.SerializedFields(type).Where(f => f.FieldType == typeof(GameObject)))
            {
                var node = Engine.Tree(uiRoot).FirstOrDefault(g => Plain(g.name) == Plain(f.Name));
                if (node == null) continue;
                Object.DestroyImmediate((GameObject)f.GetValue(component));
                f.SetValue(component, node);
            }
            root.SetActive(true);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }
}

namespace UnityEngine.Video
{
    /// <summary>A player with a blank clip: a video that plays ends on the next frame.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public bool isPlaying { get; private set; }
        int startedFrame;

        void OnEnable()
        {
            Engine.Ticked -= Tick; Engine.Ticked += Tick;
            Play();
        }
        void OnDisable() { Engine.Ticked -= Tick; isPlaying = false; }
        public void Play() { isPlaying = true; startedFrame = Time.frameCount; }
        void Tick()
        {
            if (!isPlaying || Time.frameCount <= startedFrame) return;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}
