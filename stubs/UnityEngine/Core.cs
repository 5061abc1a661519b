// Stand-in for Unity's core services (UnityEngine): Time, Input, Screen, Application, PlayerPrefs,
// Debug, JsonUtility, Resources, scene management, attributes and layer masks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityStubs;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    public enum KeyCode { Escape = 27 }

    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public enum FilterMode { Point }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
        }
    }

    public static class Input
    {
        static bool held, down, up;
        static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        /// <summary>The player moves the pointer (screen pixels) and presses or releases it.</summary>
        public static void Feed(Vector3 screenPosition, bool pressed)
        {
            mousePosition = screenPosition;
            if (pressed && !held) down = true;
            if (!pressed && held) up = true;
            held = pressed;
        }

        public static void FeedKey(KeyCode key, bool pressed)
        {
            if (pressed) keysHeld.Add(key);
            if (!pressed && keysHeld.Remove(key)) keysUp.Add(key);
        }

        internal static void EndFrame()
        {
            down = up = false;
            keysUp.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320;
    }

    public static class Application
    {
        public static string identifier { get; set; } = "com.example.waterline";
        public static string version { get; set; } = "1.0";
        public static string productName { get; set; } = "Water Lines";
        public static string persistentDataPath { get; set; } = ".";
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Debug.Log("[OpenURL] " + url);

        public static void Quit()
        {
            Debug.Log("[Application] Quit");
            Engine.QuitRequested = true;
        }
    }

    /// <summary>Kept in PlayerPrefs.json in the data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public static class Debug
    {
        /// <summary>Where the log goes; the player prints it.</summary>
        public static Action<string> sink = Console.WriteLine;
        public static void Log(object message) => sink(message?.ToString());
        public static void LogWarning(object message) => sink("[Warning] " + message);
        public static void LogError(object message) => sink("[Error] " + message);
        public static void LogException(Exception e) => sink("[Exception] " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
    }

    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("[Handheld] Vibrate");
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> factories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>The folder that holds the files Resources.Load reads (src/Resources, copied beside the program).</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The player registers prefabs under their Resources path; each is built once, when first loaded.</summary>
        public static void Register(string path, Func<GameObject> build) => factories[path] = build;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            if (factories.TryGetValue(path, out var build))
            {
                if (!prefabs.TryGetValue(path, out var prefab))
                {
                    prefab = prefabs[path] = Engine.BuildAsset(build);
                    prefab.name = path.Split('/').Last();
                }
                if (type == typeof(GameObject) || type == typeof(Object)) return prefab;
                return prefab.GetComponent(type);
            }
            var dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
            var name = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir).OrderBy(f => f).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
            if (file == null) return null;
            if (type == typeof(TextAsset))
                return new TextAsset { name = name, text = File.ReadAllText(file) };
            if (type == typeof(Texture2D) || type == typeof(Sprite))
            {
                var tex = new Texture2D(1, 1) { name = name };
                if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
                return type == typeof(Texture2D) ? tex : (Object)Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    /// <summary>Unity's JSON: public and [SerializeField] fields only; nested types by their fields.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            JsonNode node;
            try { node = JsonNode.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (!(node is JsonObject)) throw new ArgumentException("JSON must represent an object type.");
            return Read(node, type);
        }

        static object Read(JsonNode node, Type type)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node is JsonValue sv && sv.TryGetValue(out string s) ? s : node.ToJsonString();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(node.GetValue<double>(), type);
            if (type.IsArray)
            {
                var items = ((JsonArray)node).Select(n => Read(n, type.GetElementType())).ToArray();
                var arr = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var n in (JsonArray)node) list.Add(Read(n, type.GetGenericArguments()[0]));
                return list;
            }
            var obj = Activator.CreateInstance(type, true);
            Fill((JsonObject)node, obj);
            return obj;
        }

        static void Fill(JsonObject node, object target)
        {
            foreach (var f in Engine.SerializedFields(target.GetType()))
                if (node.TryGetPropertyValue(f.Name, out var value) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, Read(value, f.FieldType));
        }

        public static string ToJson(object obj) => obj == null ? "" : Write(obj, obj.GetType()).ToJsonString();

        static JsonNode Write(object v, Type type)
        {
            if (v == null) return type == typeof(string) ? JsonValue.Create("") : null;
            switch (v)
            {
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case IConvertible c when type.IsPrimitive || v is decimal: return JsonValue.Create(c.ToDecimal(null));
                case IList list:
                    var arr = new JsonArray();
                    var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    foreach (var item in list) arr.Add(Write(item, et));
                    return arr;
            }
            var o = new JsonObject();
            foreach (var f in Engine.SerializedFields(v.GetType()))
                if (!typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    o[f.Name] = Write(f.GetValue(v), f.FieldType);
            return o;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public bool isLoaded => data != null && data.loaded;
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.scenes.Count;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(true, sceneName, mode == LoadSceneMode.Additive, null);

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.QueueSceneOp(false, sceneName, false, op);
            return op;
        }

        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.LastOrDefault(s => s.name == name));
    }
}
