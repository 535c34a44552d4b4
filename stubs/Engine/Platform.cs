// Engine stand-in: the desktop player's Application, Screen, Time, Debug, PlayerPrefs and Input, and
// the Android bridge classes, which exist only so that the Android branches compile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

    public enum KeyCode { None, Escape }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer, so the Android and iPhone branches never run.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string identifier => "com.digitalcoloring.standin";

        /// <summary>The setting PERSISTENT_DATA_PATH, else a folder under the user's home; made when missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".digitalcoloring");
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Ends the run after the frame, calling OnApplicationQuit on every behaviour.</summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size of 1080 by 1920.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Time
    {
        public static float deltaTime => 1f / 30;
        public static float time { get; internal set; }
    }

    /// <summary>
    /// Empty: none of Unity's Random members exist here.
    /// </summary>
    public static class Random { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    /// <summary>Kept in one JSON file in persistentDataPath, written on each Set.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!System.IO.File.Exists(File)) return values;
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File)))
                    values[pair.Key] = pair.Value.ValueKind == JsonValueKind.Number ? pair.Value.GetInt32() : pair.Value.GetString();
                return values;
            }
        }

        /// <summary>Forgets what was read, so that the next call reads the file again.</summary>
        internal static void Forget() => values = null;

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Writes the whole file on every Set, whereas Unity keeps changes in memory until Save
            // or quit.
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) => Set(key, value);
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        /// <summary>True in the frame after the key was pressed.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
            touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public delegate void AndroidJavaRunnable();

    /// <summary>There is no Java VM on this player: making one throws.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new InvalidOperationException("No Java VM on this player: " + className);
        }

        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
