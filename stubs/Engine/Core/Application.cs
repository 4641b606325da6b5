// Stand-in for the Unity engine: Application, SceneManager/Scene, PlayerPrefs, Debug and small enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; }
        }
        public static string dataPath => Path.GetDirectoryName(EngineHost.ResourcesPath.TrimEnd('/', '\\'));
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.Android;

        // The language of this machine's UI culture (Unknown for the invariant culture).
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "iv": return SystemLanguage.Unknown;
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
                    case "sr": case "hr": case "bs": return SystemLanguage.SerboCroatian;
                }
                while (!c.IsNeutralCulture && c.Parent != CultureInfo.InvariantCulture) c = c.Parent;
                string name = c.EnglishName.Split(' ', '(')[0];
                return Enum.TryParse(name, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        /// <summary>
        /// Only sets the host's flag; Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
        /// <summary>
        /// Only logs the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        // Answers, on the next frame, a stable id for this machine kept in a file of persistentDataPath.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            string file = Path.Combine(persistentDataPath, "advertising-id");
            if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString());
            string id = File.ReadAllText(file).Trim();
            World.s_nextFrame.Add(() => delegateMethod(id, true, ""));
            return true;
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName) =>
            new AsyncOperation(() => SceneManager.Load(levelName, LoadSceneMode.Additive));
    }

    // Player preferences, kept in a JSON file in persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                return s_values;
            }
        }
        internal static void Clear() => s_values = null;

        /// <summary>
        /// Every change is written to the file at once, and so are DeleteKey and DeleteAll; Unity
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Set(key, new Dictionary<string, int> { ["int"] = value });
        public static void SetFloat(string key, float value) => Set(key, new Dictionary<string, float> { ["float"] = value });
        public static void SetString(string key, string value) => Set(key, new Dictionary<string, string> { ["string"] = value });
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement e) && e.TryGetProperty("int", out JsonElement v) ? v.GetInt32() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out JsonElement e) && e.TryGetProperty("float", out JsonElement v) ? v.GetSingle() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement e) && e.TryGetProperty("string", out JsonElement v) ? v.GetString() : defaultValue;
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true; Unity is true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        static string Text(object message) => message == null ? "Null" : message.ToString();

        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        // The editor's pause button; a player goes on.
        public static void Break() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string m_name;
        internal int m_handle;
        public string name => m_name;
        public bool isLoaded => m_name != null;
        public bool IsValid() => m_name != null;
        public override int GetHashCode() => m_handle;
        public override bool Equals(object other) => other is Scene s && s.m_handle == m_handle;
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
    }

    // Scenes are not written: a load only destroys (Single mode) and raises sceneLoaded; the host creates the objects.
    public static class SceneManager
    {
        static Scene s_active;
        static int s_handles;
        static readonly List<(string name, LoadSceneMode mode)> s_pending = new List<(string, LoadSceneMode)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => s_active;
        /// <summary>
        /// At most 1, because additive loads never become the active scene; Unity counts every
        /// loaded scene, additive ones included.
        /// </summary>
        public static int sceneCount => s_active.isLoaded ? 1 : 0;

        // As in Unity, the load completes at the start of the next frame.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_pending.Add((sceneName, mode));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            new AsyncOperation(() => Load(sceneName, mode));

        internal static void ApplyPending()
        {
            var loads = s_pending.ToArray();
            s_pending.Clear();
            foreach (var (name, mode) in loads) Load(name, mode);
        }

        internal static void Load(string name, LoadSceneMode mode)
        {
            var scene = new Scene { m_name = name, m_handle = ++s_handles };
            if (mode == LoadSceneMode.Single)
            {
                World.DestroySceneRoots();
                s_active = scene;
            }
            try { sceneLoaded?.Invoke(scene, mode); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Reset()
        {
            s_active = default;
            s_pending.Clear();
            sceneLoaded = null;
        }
    }
}
