using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVDENIX.Unity
{
    /// <summary>
    /// String table of the current language, read from the TextAsset Resources/Languages/&lt;SystemLanguage name&gt;.
    /// </summary>
    public static class LanguageManager
    {
        // File format: one "key=value" per line (split at the first '='); blank lines and lines starting with '#' are skipped; "\n" in a value is a line break.
        private const string k_folder = "Languages/";
        private const string k_prefsKey = "Language";

        private static bool _loaded = false;
        private static SystemLanguage _currentLanguage = SystemLanguage.English;
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();
        // Keys in file order, so GetKeyStartingWith returns the first one written.
        private static List<string> _keys = new List<string>();

        public static SystemLanguage CurrentLanguage
        {
            get
            {
                Load();
                return _currentLanguage;
            }
        }

        /// <summary>
        /// Switches the table at once and keeps the choice for the next launches.
        /// </summary>
        public static void SetLanguage(SystemLanguage p_language)
        {
            _loaded = true;
            ReadTable(p_language);
            PlayerPrefs.SetString(k_prefsKey, _currentLanguage.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A missing key gives the key itself.
        /// </summary>
        public static string GetStringForKey(string p_key)
        {
            Load();

            string l_value;
            if (p_key != null && _strings.TryGetValue(p_key, out l_value))
            {
                return l_value;
            }
            return p_key;
        }

        public static bool HasStringForKey(string p_key)
        {
            Load();
            return p_key != null && _strings.ContainsKey(p_key);
        }

        /// <summary>
        /// First key (in file order) that starts with the prefix, or null.
        /// </summary>
        public static string GetKeyStartingWith(string p_prefix)
        {
            Load();

            for (int i = 0; i < _keys.Count; i++)
            {
                if (_keys[i].StartsWith(p_prefix, StringComparison.Ordinal))
                {
                    return _keys[i];
                }
            }
            return null;
        }

        /// <summary>
        /// First use: the language chosen before, else the device language.
        /// </summary>
        private static void Load()
        {
            if (!_loaded)
            {
                _loaded = true;

                SystemLanguage l_language = Application.systemLanguage;
                string l_saved = PlayerPrefs.GetString(k_prefsKey, string.Empty);
                if (!string.IsNullOrEmpty(l_saved) && Enum.IsDefined(typeof(SystemLanguage), l_saved))
                {
                    l_language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), l_saved);
                }

                ReadTable(l_language);
            }
        }

        /// <summary>
        /// A language without a text file falls back to English.
        /// </summary>
        private static void ReadTable(SystemLanguage p_language)
        {
            TextAsset l_file = Resources.Load<TextAsset>(k_folder + p_language.ToString());
            if (l_file == null && p_language != SystemLanguage.English)
            {
                p_language = SystemLanguage.English;
                l_file = Resources.Load<TextAsset>(k_folder + p_language.ToString());
            }

            _currentLanguage = p_language;
            _strings.Clear();
            _keys.Clear();

            if (l_file == null)
            {
                Debug.LogWarning("LanguageManager: no text file for " + p_language);
                return;
            }

            string[] l_lines = l_file.text.Split('\n');
            for (int i = 0; i < l_lines.Length; i++)
            {
                string l_line = l_lines[i].TrimEnd('\r');
                int l_separator = l_line.IndexOf('=');
                if (l_line.Length == 0 || l_line[0] == '#' || l_separator <= 0)
                {
                    continue;
                }

                string l_key = l_line.Substring(0, l_separator).Trim();
                string l_value = l_line.Substring(l_separator + 1).Replace("\\n", "\n");

                if (!_strings.ContainsKey(l_key))
                {
                    _keys.Add(l_key);
                }
                _strings[l_key] = l_value;
            }
        }
    }
}
