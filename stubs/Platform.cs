// Stand-in for the Unity engine's Debug, Time, Application, Screen, SleepTimeout, PlayerPrefs and
// JsonUtility (engine.md rules 7, 9, 10, 12, 13 and 15).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => EngineHost.Output($"[Log] {message}");
        public static void LogWarning(object message) => EngineHost.Output($"[Warning] {message}");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => EngineHost.Output($"[Error] {message}");
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static double timeAsDouble { get; internal set; }
        public static double realtimeSinceStartupAsDouble => timeAsDouble;
    }

    public static class Application
    {
        private static string _persistentDataPath;

        /// <summary>A per-user folder unless the host sets one; either is made if missing.</summary>
        public static string persistentDataPath
        {
            get => _persistentDataPath ??= Directory.CreateDirectory(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName)).FullName;
            set
            {
                _persistentDataPath = value;
                Directory.CreateDirectory(value);
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        public static void Quit() => EngineHost.Quit();
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 400;
        public static int height { get; private set; } = 800;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        /// <summary>The whole screen unless the host sets a safe area.</summary>
        public static Rect safeArea => EngineHost.SafeArea ?? new Rect(0f, 0f, width, height);

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Keeps its values in PlayerPrefs.json in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
        }

        private static Store _store;
        private static string _loadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Store Current
        {
            get
            {
                if (_loadedFrom != FilePath)
                {
                    _loadedFrom = FilePath;
                    _store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return _store;
            }
        }

        public static float GetFloat(string key, float defaultValue) => Current.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue) => Current.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Current.floats[key] = value;
        public static void SetInt(string key, int value) => Current.ints[key] = value;

        public static void Save()
            => File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>Hands on to System.Text.Json with fields included.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
            => JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions { IncludeFields = true, WriteIndented = prettyPrint });

        public static T FromJson<T>(string json)
            => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}
