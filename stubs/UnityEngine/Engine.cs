// Stand-in for the Unity player loop and its services: the frame order (Start, FixedUpdate,
// physics, Update, tweens, LateUpdate, Invoke, layout, destroys), scene loading through builders
// that the host registers, Time, Input, Screen, Application, Debug, PlayerPrefs and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: scenes, frames, prefabs and the tween hook.</summary>
    public static class Engine
    {
        /// <summary>Raised once a frame after Update and before LateUpdate.</summary>
        public static event Action TweenUpdate;
        public static string SceneName { get; private set; }
        public static bool QuitRequested { get; private set; }

        internal static bool building;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<(MonoBehaviour mb, string name, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static string pendingScene;

        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed && !o.IsPrefab);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Marks a template: it never runs, and its Instantiate clones do.</summary>
        public static void Prefab(GameObject go) => go.prefab = true;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Component c)
        {
            components.Add(c);
            if (building) pendingAwake.Add(c);
        }

        /// <summary>Ends the scene's objects, except DontDestroyOnLoad ones, and builds the named scene.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in objects.ToList())
                if (!go.destroyed && go.transform.parent == null && !go.persistent) DestroyNow(go);
            invokes.RemoveAll(i => i.mb.destroyed);
            SceneName = name;
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            AwakePending();
        }

        internal static void RequestScene(string name) => pendingScene = name;

        static void AwakePending()
        {
            List<Component> list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (Component c in list)
                if (!c.destroyed && c.gameObject.activeInHierarchy && !c.gameObject.IsPrefab) AwakeOne(c);
        }

        internal static void AwakeOne(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building || go.IsPrefab || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) AwakeOne(c);
            foreach (Transform t in go.transform.children.ToList()) AwakeTree(t.gameObject);
        }

        static bool Runs(MonoBehaviour b) => b.awoken && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && !b.gameObject.IsPrefab;

        internal static void Call(MonoBehaviour b, string method, params object[] args)
        {
            MethodInfo m = LifecycleMethods.Find(b.GetType(), method);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e)
            {
                // Printed, and the frame goes on, as in the player.
                Console.WriteLine("Exception in " + b.GetType().Name + "." + method + ": " + e.InnerException);
            }
        }

        static void Phase(string method)
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                if (Runs(b) && b.started) Call(b, method);
        }

        /// <summary>One frame, which is also one fixed step.</summary>
        public static void Frame()
        {
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
                if (Runs(b) && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            // Runs each FixedUpdate once per frame and steps physics once, where Unity may run
            // zero or several fixed steps in a frame, depending on the time that has passed.
            Phase("FixedUpdate");
            Physics.Step();
            Phase("Update");
            TweenUpdate?.Invoke();
            Phase("LateUpdate");
            Time.time += Time.deltaTime;
            foreach (var i in invokes.Where(i => i.due <= Time.time + 1e-4f).ToList())
            {
                invokes.Remove(i);
                if (!i.mb.destroyed) Call(i.mb, i.name);
            }
            foreach (UI.HorizontalLayoutGroup h in components.OfType<UI.HorizontalLayoutGroup>().ToList())
                if (h.isActiveAndEnabled) h.SetLayoutHorizontal();
            foreach (Object o in pendingDestroy.ToList()) DestroyNow(o);
            pendingDestroy.Clear();
            components.RemoveAll(c => c.destroyed);
            objects.RemoveAll(o => o.destroyed);
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                LoadScene(s);
            }
        }

        public static void Frames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay) => invokes.Add((mb, name, Time.time + delay));

        internal static void QueueDestroy(Object o) => pendingDestroy.Add(o);

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform t in go.transform.children.ToList()) DestroyNow(t.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.transform.parentValue?.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Clones a GameObject with its children and components; references inside the
        /// original point at the clone's own parts in the copy.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasBuilding = building;
            building = true;
            GameObject copy = CloneTree(src, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            building = wasBuilding;
            if (!wasBuilding)
            {
                pendingAwake.Clear();
                AwakeTree(copy);
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(true) { name = src.name, tag = src.tag, layer = src.layer, activeSelfValue = src.activeSelfValue };
            Register(go);
            map[src] = go;
            foreach (Component c in src.components.Where(c => !c.destroyed))
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CloneTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(MonoBehaviour) };

        /// <summary>
        /// Copies every instance field, private ones included, down to the engine bases, whereas
        /// Unity's Instantiate copies only serialized fields and leaves the others at their
        /// defaults.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) && (f.Name == "parentValue" || f.Name == "children")) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (v is System.Collections.IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) copy.Add(Remap(e, map));
                return copy;
            }
            return v;
        }

        /// <summary>Saves PlayerPrefs and asks the host to stop.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            QuitRequested = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float timeScale = 1;
        /// <summary>
        /// A fixed step scaled by timeScale, where Unity measures the real time since the last
        /// frame.
        /// </summary>
        public static float deltaTime => 0.02f * timeScale;
        /// <summary>
        /// Read-only here, while Unity lets the fixed step be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    /// <summary>
    /// Holds only two keys, where Unity's KeyCode names the whole keyboard, mouse and joysticks.
    /// </summary>
    public enum KeyCode { LeftArrow, RightArrow }

    /// <summary>Set by the host: the held mouse button, its position and held keys.</summary>
    public static class Input
    {
        static readonly bool[] buttons = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => buttons[button];
        public static void SetMouseButton(int button, bool held) => buttons[button] = held;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static void SetKey(KeyCode key, bool held) { if (held) keys.Add(key); else keys.Remove(key); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fields the host can set, whereas Unity's Screen reports the real display's size through
        /// read-only properties.
        /// </summary>
        public static int width = 1080, height = 1920;
    }

    public static class Application
    {
        /// <summary>
        /// Settable here, while Unity's persistentDataPath is read-only and chosen by the platform.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TwistingRoad");
        /// <summary>
        /// Stored but never read, since Frames runs as fast as the host calls it, while Unity uses
        /// it to limit the frame rate.
        /// </summary>
        public static int targetFrameRate;
        /// <summary>
        /// Only prints the address, where Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => Engine.Quit();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the ray in the Scene view and Game view gizmos.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    /// <summary>Kept in memory; Save() and quitting write them to a file in persistentDataPath, read at first use.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> prefs;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string[]> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string[]>();
                }
                return prefs;
            }
        }

        static string Get(string key, string type) => Prefs.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null;
        public static int GetInt(string key, int d = 0) => Get(key, "i") is string s ? int.Parse(s) : d;
        public static string GetString(string key, string d = "") => Get(key, "s") ?? d;
        public static void SetInt(string key, int v) => Prefs[key] = new[] { "i", v.ToString() };
        public static void SetString(string key, string v) => Prefs[key] = new[] { "s", v };
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>Text assets come from the Resources folder beside the program; materials, sprites
    /// and textures are blank placeholders named after their path (there is no art).</summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out Object o)) return o;
            if (type == typeof(Material)) o = new Material(path) { mainTexture = new Texture2D { name = path } };
            else if (type == typeof(Sprite)) o = new Sprite { name = path };
            else if (typeof(Texture).IsAssignableFrom(type)) o = new Texture2D { name = path };
            else o = LoadText(path);
            return loaded[(path, type)] = o;
        }

        static TextAsset LoadText(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame, as the player does.</summary>
        public static void LoadScene(string name) => Engine.RequestScene(name);
    }
}
