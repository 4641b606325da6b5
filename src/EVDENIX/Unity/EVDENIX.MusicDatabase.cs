/*
 * Maps music keys to AudioClip assets under a Resources folder; MusicManager asks it for the clip
 * of each key it plays.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace EVDENIX.Unity
{
    [Serializable]
    public class MusicDatabase : ScriptableObject
    {
        public string m_musicDirectoryPath;

        /// <summary>
        /// Parallel to m_files: the key at index i names the file at index i, and a duplicated key
        /// resolves to its first index.
        /// </summary>
        [HideInInspector]
        public List<string> m_keys;
        [HideInInspector]
        public List<string> m_files;
        
        public AudioClip GetAudioClipForKey(string p_key)
        {
            AudioClip audioClip = null;
            if (m_keys.Contains(p_key))
            {
                // For key "menu" at index 0, m_files[0] "theme" and directory "Music", this loads
                // Resources path "Music/theme"; a null result, either a missing asset or one that
                // is not an AudioClip, is logged and returned.
                audioClip = Resources.Load(m_musicDirectoryPath + "/" + m_files[m_keys.IndexOf(p_key)]) as AudioClip;
                if (audioClip == null)
                {
                    Debug.LogError("[MusicDatabase GetAudioFilePathForKey] File not found for key " + p_key + " path " + m_musicDirectoryPath + "/" + m_files[m_keys.IndexOf(p_key)]);
                }
            }
            else
            {
                Debug.LogError("[MusicDatabase GetAudioFilePathForKey] No file set for key " + p_key);
            }

            return audioClip;
        }
    }
}
