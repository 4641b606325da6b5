using UnityEngine;
using System;

namespace EVDENIX.Unity
{
    /// <summary>
    /// This class is used as a Singleton, which means it is unique and accessible from any other class in the project as long as they include the namespace
    /// Please note that handling multiple AudioSources could be done with an Object Pool pattern (with a limited number of AudioSource components)
    /// but we keep this simple for now.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class MusicManager : MonoBehaviour
    {
        private const string ACTIVE_MUSIC_KEY = "MusicManager_Active";
        private const string VOLUME_MUSIC_KEY = "MusicManager_Volume";

        #region Fields

        public static MusicManager instance;

        public MusicDatabase m_musicDatabase;

        /// <summary>
        /// Static, so the preferences outlive any one instance and are created once, on the first
        /// Start.
        /// </summary>
        private static AudioPreferences _audioPreferences;

        private AudioSource _audioSource;
        private float _audioSourceBaseVolume;

        private string _currentMusicKey = string.Empty;

        #endregion

        #region Getters and Setters

        private static void Initialize()
        {
            if(_audioPreferences == null) _audioPreferences = new AudioPreferences(ACTIVE_MUSIC_KEY, VOLUME_MUSIC_KEY);
        }

        /// <summary>
        /// Only usable after a MusicManager has run Start, because _audioPreferences is created
        /// there.
        /// </summary>
        public static bool IsAudioActive
        {
            get
            {
                return _audioPreferences.IsAudioActive;
            }
            set
            {
                _audioPreferences.IsAudioActive = value;
            }
        }

        public static float AudioVolume
        {
            get
            {
                return _audioPreferences.AudioVolume;
            }
            set
            {
                _audioPreferences.AudioVolume = value;
            }
        }
        #endregion

        #region Unity Lifecycle

        private void Awake()
        {
            // The first instance is kept across scene loads; any later one destroys its whole
            // GameObject.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this);
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        
        private void Start()
        {
            if (_audioPreferences == null) Initialize();

            //retrieve linked database
            if (m_musicDatabase == null)
            {
                Debug.LogError("[MusicManager Start] No MusicDatabase attached to this script");
            }

            _audioSource = this.GetComponent<AudioSource>();
            // The inspector volume is kept as a base and scaled by the preference. For example,
            // 0.8 base with 0.5 preference gives 0.4.
            _audioSourceBaseVolume = _audioSource.volume;
            _audioSource.volume = _audioSourceBaseVolume * _audioPreferences.AudioVolume;
            _audioSource.loop = true;
            _audioPreferences.OnAudioActivationEvent += HandleOnAudioActivationEvent;
            _audioPreferences.OnAudioVolumeChangedEvent += HandleOnAudioVolumeChangedEvent;

            // Stops anything the AudioSource started by itself while music is switched off.
            if (!_audioPreferences.IsAudioActive)
            {
				_audioSource.Stop();
            }
        }
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
            _audioPreferences.OnAudioActivationEvent -= HandleOnAudioActivationEvent;
            _audioPreferences.OnAudioVolumeChangedEvent -= HandleOnAudioVolumeChangedEvent;
		}

		/// <summary>
		/// Handles the on audio volume changed event, which can be called from another script to update the value of the volume
		/// </summary>
		/// <param name="p_value">the new volume</param>
        private void HandleOnAudioVolumeChangedEvent(float p_value)
        {
            _audioSource.volume = _audioSourceBaseVolume * p_value;
        }

		/// <summary>
		/// Handles the on audio activation event, which is called from another script to turn the AudioClip off or on
		/// </summary>
		/// <param name="p_value">If set to <c>true</c> p_value.</param>
        private void HandleOnAudioActivationEvent(bool p_value)
        {
            // Only stopping is handled; switching audio back on does not resume music until
            // PlayMusic is called.
            if (!p_value)
            {
                _audioSource.Stop();
            }
        }
        #endregion

		#region Controls
		
        private void SetCurrentMusic(string p_musicKey, bool p_play)
        {
            // Asking again for the current key does nothing, so it neither restarts the track nor
            // plays it after a stop.
            if (_currentMusicKey != p_musicKey)
            {
                _currentMusicKey = p_musicKey;
                _audioSource.clip = m_musicDatabase.GetAudioClipForKey(p_musicKey);
                if (p_play)
                {
                    PlayMusic();
                }
            }
        }

        private void PlayMusic()
        {   
            // Play requests are ignored while music is off.
            if (_audioPreferences.IsAudioActive)
            {
                _audioSource.Play();
            }
        }

        /// <summary>
        /// A null or empty key resumes the current track if one was set. Does nothing while no
        /// instance exists.
        /// </summary>
        public static void PlayMusic(string p_musicKey)
        {
            if (instance != null)
            {
                if (!string.IsNullOrEmpty(p_musicKey))
                {
                    instance.SetCurrentMusic(p_musicKey, true);
                }
                else
                {
                    if (!string.IsNullOrEmpty(instance._currentMusicKey))
                    {
                        instance.PlayMusic();
                    }
                }
            }
        }

        public static void StopMusic()
        {
            if (instance != null)
            {
                instance._audioSource.Stop();
            }
        }
		#endregion
    }
}
