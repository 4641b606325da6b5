using UnityEngine;
using System;

namespace EVDENIX.Unity
{
    /// <summary>
    /// Plays sound effects through a single AudioSource, following the shared sound preferences.
    /// Please note that handling multiple AudioSources could be done with an Object Pool pattern (with a limited number of AudioSource components)
    /// but we keep this simple for now.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class SoundManager : MonoBehaviour
    {
        private const string ACTIVE_SOUND_KEY = "SoundManager_Active";
        private const string VOLUME_SOUND_KEY = "SoundManager_Volume";

        #region Fields

        /// <summary>
        /// Separate PlayerPrefs keys keep sound settings independent of music settings. Shared by
        /// all SoundManager instances.
        /// </summary>
        private static AudioPreferences _audioPreferences;

        private AudioSource _audioSource;
        private float _audioSourceBaseVolume;

        #endregion

        #region Getters and Setters

        private static void Initialize()
        {
            if(_audioPreferences == null)  _audioPreferences = new AudioPreferences (ACTIVE_SOUND_KEY, VOLUME_SOUND_KEY);
        }

        /// <summary>
        /// Only usable after a SoundManager has run Start, because _audioPreferences is created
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
        
        private void Start()
        {
            if (_audioPreferences == null) Initialize ();

            _audioSource = this.GetComponent<AudioSource>();
            // The base volume is captured once; effective volume is base times preference, for
            // example 1 times 0.6 gives 0.6.
            _audioSourceBaseVolume = _audioSource.volume;
            _audioSource.volume = _audioSourceBaseVolume * _audioPreferences.AudioVolume;
            _audioPreferences.OnAudioVolumeChangedEvent += HandleOnAudioVolumeChanged;
            _audioPreferences.OnAudioActivationEvent += HandleOnAudioActivationEvent;
        }

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
            _audioPreferences.OnAudioVolumeChangedEvent -= HandleOnAudioVolumeChanged;
            _audioPreferences.OnAudioActivationEvent -= HandleOnAudioActivationEvent;
		}

		/// <summary>
		/// Handles the on audio activation event, which is called from another script to turn the AudioClip off or on
		/// </summary>
		/// <param name="p_value">If set to <c>true</c> p_value.</param>
        private void HandleOnAudioActivationEvent(bool p_value)
        {
            if (!p_value)
            {
                _audioSource.Stop();
            }
        }

		/// <summary>
		/// Handles the on audio volume changed event, which can be called from another script to update the value of the volume
		/// </summary>
		/// <param name="p_value">the new volume</param>
        private void HandleOnAudioVolumeChanged(float p_value)
        {
            _audioSource.volume = _audioSourceBaseVolume * p_value;
        }

        #endregion

		#region Controls

        /// <summary>
        /// Replays whatever clip is already assigned, without looping.
        /// </summary>
        public void PlayClip()
        { 
			if (_audioPreferences.IsAudioActive && _audioSource.clip != null)
            {
                _audioSource.loop = false;
                _audioSource.Play();
            }
        }

        /// <summary>
        /// A null p_clip reuses the last assigned clip. The volume set here is scale times
        /// preference and ignores the base volume. For example, 0.5 times 0.8 gives 0.4, which
        /// holds until the next volume change.
        /// </summary>
        public void PlayClip(AudioClip p_clip, float p_volumeScale)
        {
            if (_audioPreferences.IsAudioActive)
			{
				if (p_clip != null)
				{
					_audioSource.clip = p_clip;
				}

				if (_audioSource.clip != null)
				{
					_audioSource.loop = false;
					_audioSource.volume = p_volumeScale * _audioPreferences.AudioVolume;
					_audioSource.Play();
				}
			}
        }

        /// <summary>
        /// Loop is set only when a new clip is given, so a null p_clip keeps the previous loop
        /// state.
        /// </summary>
        public void PlayClipLoop(AudioClip p_clip, float p_volumeScale)
        {
            if (_audioPreferences.IsAudioActive)
            {
				if (p_clip != null)
				{
					_audioSource.loop = true;
					_audioSource.clip = p_clip;
				}

				if (_audioSource.clip != null)
				{
					_audioSource.volume = p_volumeScale * _audioPreferences.AudioVolume;
					_audioSource.Play();
				}
			}
        }

		/// <summary>
		/// PlayOneShot leaves the assigned clip untouched and lets sounds overlap. p_volumeScale
		/// multiplies the AudioSource's current volume.
		/// </summary>
		public void PlayClipOneShot(AudioClip p_clip, float p_volumeScale)
		{ 
			if (_audioPreferences.IsAudioActive && p_clip != null)
			{   
				_audioSource.PlayOneShot(p_clip, p_volumeScale);
			}
		}
		#endregion
    }
}
