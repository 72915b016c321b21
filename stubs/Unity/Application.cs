// Stand-in for the Unity engine (Application, Screen, PlayerPrefs, Debug, Input, SceneManager): plain values the host sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Application
    {
        /// <summary>The launch URL (settable here: the host gives it from its arguments).</summary>
        public static string absoluteURL { get; set; } = "";
        /// <summary>
        /// Always false in this stub; Unity gives true when running in the editor.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        /// <summary>
        /// Always true in this stub; Unity follows whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static string productName { get; set; } = "Games";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static event Action quitting;

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exitCode argument is not used here; Unity's player passes it on as the process exit
        /// code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.SendQuit();
            quitting?.Invoke();
            EngineLoop.QuitRequested = true;
            Debug.Log("[Application] Quit");
        }
        /// <summary>
        /// Only logged in this stub; Unity opens the URL with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("[Application] OpenURL " + url);

        internal static void Reset() { quitting = null; absoluteURL = ""; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size starts at a fixed 1920x1080 here and changes only through SetResolution; Unity
        /// reports the real window or screen size.
        /// </summary>
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        static FullScreenMode mode = FullScreenMode.Windowed;
        /// <summary>One state with fullScreenMode, as in Unity: setting either one changes the other.</summary>
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set { if (value != fullScreen) fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; } }
        /// <summary>Nothing is drawn: a change of the window is logged, so a run shows it.</summary>
        public static FullScreenMode fullScreenMode { get => mode; set { if (value != mode) SetResolution(width, height, value); } }
        /// <summary>
        /// Only records the values and logs them in this stub; Unity resizes the actual window.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w; height = h; Screen.mode = mode;
            Debug.Log($"[Screen] {mode} {w}x{h}");
        }
        /// <summary>A fresh start (EngineLoop.Reset): the player's window as it opens.</summary>
        internal static void Reset() { width = 1920; height = 1080; mode = FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, bool full) => SetResolution(w, h, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }

    /// <summary>PlayerPrefs kept in a JSON file so that settings survive a restart.</summary>
    public static class PlayerPrefs
    {
        /// <summary>Where the values are kept (stand-in only; the host and tests set it).</summary>
        public static string FilePath
        {
            get => filePath;
            set { filePath = value; values = null; }
        }
        static string filePath = Environment.GetEnvironmentVariable("GAMES_PLAYERPREFS") ?? Path.Combine(Path.GetTempPath(), "games-playerprefs.json");
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(filePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(filePath)) ?? new Dictionary<string, JsonElement>()
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        /// <summary>
        /// Each set writes the whole file at once here; Unity keeps the change in memory until Save
        /// or quit.
        /// </summary>
        static void Put(string key, object v) { Values[key] = JsonSerializer.SerializeToElement(v); Save(); }
        public static void SetInt(string key, int v) => Put(key, v);
        public static void SetFloat(string key, float v) => Put(key, v);
        public static void SetString(string key, string v) => Put(key, v);
        public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out var i) ? i : def;
        public static float GetFloat(string key, float def = 0f) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : def;
        public static string GetString(string key, string def = "") => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : def;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void Save()
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(filePath, JsonSerializer.Serialize(Values));
        }
    }

    public static class Debug
    {
        /// <summary>Every line logged, for tests to read (stand-in only).</summary>
        public static readonly List<string> Lines = new List<string>();
        static void Write(string kind, object message)
        {
            var line = kind + (message?.ToString() ?? "Null");
            lock (Lines) { Lines.Add(line); if (Lines.Count > 20000) Lines.RemoveRange(0, 10000); }
            Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is ignored here; Unity uses it to point at that object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("[warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[warning] ", message);
        public static void LogError(object message) => Write("[error] ", message);
        public static void LogError(object message, Object context) => Write("[error] ", message);
        public static void LogException(Exception e) => Write("[exception] ", e);
        public static void LogException(Exception e, Object context) => Write("[exception] ", e);
        public static void Assert(bool condition, string message = null) { if (!condition) Write("[assert] ", message); }
        /// <summary>
        /// Empty in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d = 0f) { }
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, A = 97, D = 100, R = 114, S = 115, W = 119, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, LeftShift = 304, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>The legacy input manager: state that the host sets; nothing is read from a device.</summary>
    public static class Input
    {
        /// <summary>The keys pressed this frame (stand-in only: the host sets them for one frame).</summary>
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static Vector3 mousePosition => InputSystem.Mouse.current?.position.ReadValue() ?? Vector2.zero;
        /// <summary>
        /// There are no touches in this stub: touchCount is always 0 and GetTouch gives a default
        /// Touch for any index, while Unity reports real touches.
        /// </summary>
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        // The mouse buttons are the Input System mouse's (the device the host presses), as both input backends read one device.
        public static bool GetMouseButton(int button) => MouseButton(button)?.isPressed ?? false;
        public static bool GetMouseButtonDown(int button) => MouseButton(button)?.wasPressedThisFrame ?? false;
        /// <summary>
        /// Only buttons 0 and 1 map to a device here, so 2 (middle) and all others give false,
        /// unlike Unity.
        /// </summary>
        static InputSystem.ButtonControl MouseButton(int button)
            => button == 0 ? InputSystem.Mouse.current?.leftButton : button == 1 ? InputSystem.Mouse.current?.rightButton : null;
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public KeyCode keyCode { get; set; }
        public EventType type { get; set; }
    }
    public enum EventType { MouseDown, MouseUp, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) => sceneName = name;
        public string name => sceneName;
        /// <summary>
        /// The path is always built under Assets/Scenes here; Unity gives the scene asset's real
        /// path.
        /// </summary>
        public string path => sceneName == null ? "" : "Assets/Scenes/" + sceneName + ".unity";
        public bool IsValid() => !string.IsNullOrEmpty(sceneName);
        public override bool Equals(object o) => o is Scene s && s.sceneName == sceneName;
        public override int GetHashCode() => sceneName?.GetHashCode() ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
    }

    /// <summary>Scenes are builders that the host registers under a scene name; loading one destroys the
    /// scene's objects (not those kept by DontDestroyOnLoad) and runs the builder.</summary>
    public static class SceneManager
    {
        internal const string DontDestroyOnLoadName = "DontDestroyOnLoad";
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static string ActiveSceneName { get; private set; }
        static string pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Registers the builder of a scene (stand-in only: the host's part).</summary>
        public static void RegisterScene(string name, Action build)
        {
            scenes.RemoveAll(s => s.name == name);
            scenes.Add((name, build));
        }
        internal static int IndexOf(string name) => scenes.FindIndex(s => s.name == name);

        public static Scene GetActiveScene() => new Scene(ActiveSceneName);

        public static void LoadScene(int index) => LoadScene(scenes[index].name);
        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored: every load replaces the scene as Single does and sceneLoaded
        /// reports Single, while Unity's Additive keeps the open scenes.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode)
        {
            // Unity takes a scene's name or its path ("Assets/Scenes/Title.unity").
            if (IndexOf(name) < 0 && name != null && name.EndsWith(".unity")) name = System.IO.Path.GetFileNameWithoutExtension(name);
            if (IndexOf(name) < 0) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            if (EngineLoop.InFrame) pending = name;
            else Load(name);
        }
        public static AsyncOperation LoadSceneAsync(string name) { LoadScene(name); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode) => LoadSceneAsync(name);

        internal static void RunPendingLoad()
        {
            while (pending != null) { var n = pending; pending = null; Load(n); }
        }

        static void Load(string name)
        {
            var old = GetActiveScene();
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && !go.isAsset && go.transform.parent == null && go.sceneName != DontDestroyOnLoadName)
                    go.DestroyTree();
            if (old.IsValid()) sceneUnloaded?.Invoke(old);
            ActiveSceneName = name;
            Debug.Log($"[SceneManager] Load {name}");
            EngineLoop.Build(scenes[IndexOf(name)].build);
            var scene = GetActiveScene();
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(old, scene);
        }

        internal static void Reset()
        {
            scenes.Clear(); pending = null; ActiveSceneName = null;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }
    }
}
