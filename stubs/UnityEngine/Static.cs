// Stand-in for Unity's static services: Time, Input (set by the example's commands), Random, Debug
// (a line each on the console, warnings and errors marked), PlayerPrefs (kept in a file under
// Application.persistentDataPath), Application and Screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Space = 32,
        A = 97,
        D = 100,
        S = 115
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static readonly bool[] mouse = new bool[3];
        private static readonly bool[] mouseLastFrame = new bool[3];

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldLastFrame.Contains(key);
        public static bool GetMouseButton(int button) => mouse[button];
        public static bool GetMouseButtonDown(int button) => mouse[button] && !mouseLastFrame[button];

        // example / テスト用: キーとボタンの押下状態を設定する（離せば次の押下はまた Down になる）
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else
            {
                held.Remove(key);
                heldLastFrame.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool down)
        {
            mouse[button] = down;
            if (!down) mouseLastFrame[button] = false;
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            Array.Copy(mouse, mouseLastFrame, mouse.Length);
        }

        internal static void Clear()
        {
            held.Clear();
            heldLastFrame.Clear();
            Array.Clear(mouse, 0, mouse.Length);
            Array.Clear(mouseLastFrame, 0, mouse.Length);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);
        public static float value => (float)generator.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Write(LogType.Log, message);
        public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, message);
        public static void LogError(object message, Object context = null) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string mark = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : "[Error] ";
            Console.WriteLine(mark + text);
            Application.Notify(text, type);
        }
    }

    public static class Application
    {
        private static string dataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get; internal set; } = true;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        // example / テストは自分のフォルダを指定できる
        public static string persistentDataPath
        {
            get => dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "ActionGame");
            // Unity offers no setter. Here, setting it drops the loaded prefs, so the next read
            // loads them from the new folder.
            set
            {
                dataPath = value;
                PlayerPrefs.Reload();
            }
        }

        /// <summary>
        /// The stack trace is always an empty string here, unlike Unity, which passes the call
        /// stack of the message.
        /// </summary>
        internal static void Notify(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Save();
        }

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        internal static void Reload() => values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void SetString(string key, string value) => Values[key] = value;

        /// <summary>
        /// Parses whatever text the key holds, so a value set with SetString("5") reads back as 5.
        /// Unity keeps each key's type and would give the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void DeleteAll() => Values.Clear();

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            var lines = new List<string>();
            foreach (var pair in values) lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
            File.WriteAllLines(FilePath, lines);
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        private static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Always 1920x1080, whatever SetResolution was given.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Takes effect at once here, while Unity applies the new size when the current frame
            // ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}
