// Stand-in for the Unity engine (ScriptableObject, Resources): assets are plain objects; settings load from JSON files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> all = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            all.Add(so);
            Send(so, "Awake"); Send(so, "OnEnable");
            return so;
        }

        internal ScriptableObject CloneAsset()
        {
            var copy = CreateInstance(GetType());
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(this), copy);
            copy.name = name + "(Clone)";
            return copy;
        }

        static void Send(ScriptableObject so, string message)
        {
            var m = Behaviour.Find(so.GetType(), message);
            if (m == null) return;
            try { m.Invoke(so, null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    /// <summary>Resources: assets registered by the host, and ScriptableObject settings read from &lt;path&gt;.json
    /// under the search paths that the host (or a test) gives.</summary>
    public static class Resources
    {
        /// <summary>Folders searched for &lt;path&gt;.json (stand-in only).</summary>
        public static readonly List<string> SearchPaths = new List<string>();
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Registers an asset under a Resources path (stand-in only: the host's part).</summary>
        public static void Register(string path, Object asset) => registered[path] = asset;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out var r) && type.IsInstanceOfType(r) && r) return r;
            if (loaded.TryGetValue(type.FullName + ":" + path, out var l) && l) return l;
            // Only ScriptableObject types are read from the JSON search paths, and other
            // unregistered assets give null, whereas Unity loads any asset type under a Resources
            // folder.
            if (!typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            foreach (var dir in SearchPaths)
            {
                var file = Path.Combine(dir, path + ".json");
                if (!File.Exists(file)) continue;
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = Path.GetFileName(path);
                loaded[type.FullName + ":" + path] = so;
                return so;
            }
            return null;
        }

        /// <summary>
        /// Only registered assets are listed, matched by path prefix; JSON settings under the
        /// search paths are not.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
            => registered.Where(p => p.Key.StartsWith(path)).Select(p => p.Value).OfType<T>().ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => Object.Live<T>(true).Concat(registered.Values.OfType<T>()).Distinct().ToArray();

        internal static void Reset() { registered.Clear(); loaded.Clear(); SearchPaths.Clear(); }
    }
}
