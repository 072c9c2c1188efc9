// Stand-in for Unity's system services: Time, Debug (to the console), Screen (a stand-in display),
// Application (persistentDataPath, Quit recorded), PlayerPrefs (kept in memory), JsonUtility
// (handed on to System.Text.Json with Unity's field rules), Input (a stand-in keyboard) and
// SceneManager (no scenes are written: loading switches the active scene's name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        /// <summary>Every line logged, for the host to read back.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Quiet { get; set; }

        private static void Write(string level, object message)
        {
            string line = level + message;
            Lines.Add(line);
            if (!Quiet) Console.WriteLine(line);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
        public override string ToString() => $"{width} x {height}";
    }

    /// <summary>A stand-in display: SetResolution takes effect at the end of the frame, as in Unity.</summary>
    public static class Screen
    {
        internal static (int w, int h, FullScreenMode mode)? pending;
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static FullScreenMode fullScreenMode { get; internal set; } = FullScreenMode.Windowed;
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;
        public static Resolution currentResolution { get; internal set; } = new Resolution { width = 2560, height = 1440 };

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode mode) => pending = (width, height, mode);

        internal static void EndOfFrame()
        {
            if (pending is not var (w, h, mode)) return;
            (width, height, fullScreenMode, pending) = (w, h, mode, null);
        }
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Path.GetTempPath(), "Assembly-CSharp");

        /// <summary>A folder on this machine, made on first use as Unity's always exists; the host may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(dataPath).FullName;
            set => dataPath = value;
        }
        public static bool isQuitting { get; internal set; }
        public static void Quit() => isQuitting = true;
    }

    /// <summary>Player preferences, kept in memory.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetFloat(string key, float value) => values[key] = value;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void Save() { }
    }

    /// <summary>Unity's JSON: public fields and [SerializeField] private ones, handed on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFieldRules } },
        };

        private static void UnityFieldRules(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!Serialization.IsSerialized(field)) continue;
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : (T)JsonSerializer.Deserialize(json, typeof(T), options);
    }

    public enum KeyCode { None, Escape = 27, Space = 32, Return = 13, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    /// <summary>A stand-in keyboard: no key is down unless the host presses one for a frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>No scenes are written: loading switches the active scene's name.</summary>
    public static class SceneManager
    {
        internal static string active = "Title";
        internal static readonly List<(AsyncOperation op, string name)> loads = new List<(AsyncOperation, string)>();

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>Progress rises over a few frames and stops at 0.9 until allowSceneActivation.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            loads.Add((op, sceneName));
            return op;
        }

        internal static void Frame()
        {
            foreach (var (op, name) in loads.ToArray())
            {
                op.progress = Math.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    op.progress = 1f;
                    op.isDone = true;
                    active = name;
                    loads.Remove((op, name));
                }
            }
        }
    }
}
