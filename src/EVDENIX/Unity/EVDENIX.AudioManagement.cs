/*
 * Keeps an on/off flag and a volume for one audio channel in PlayerPrefs, under two keys chosen by
 * the caller. Both values are cached, and an event is raised each time one is set. MusicManager
 * and SoundManager each hold their own instance with their own keys and react to its events.
 */
using UnityEngine;
using System;

namespace EVDENIX.Unity
{
    /// <summary>
    /// The role of this class is to handle AudioSource preferences (active and volume)
    /// </summary>
    public class AudioPreferences
    {
		/// <summary>
		/// PlayerPrefs key of the on/off flag, stored as 1 for true and 0 for false.
		/// </summary>
		private string m_activeAudioKey;
		private string m_volumeAudioKey;

		#region Events

		public event Action<bool> OnAudioActivationEvent;
		public event Action<float> OnAudioVolumeChangedEvent;

		#endregion

		#region Properties

        private bool _isAudioActive = true;
        public bool IsAudioActive
        {
            get
            {
                return _isAudioActive;
            }
            set
            {
				PlayerPrefs.SetInt(m_activeAudioKey, Convert.ToInt32(value));
                _isAudioActive = value;
				if (OnAudioActivationEvent != null) OnAudioActivationEvent(value);
            }
        }
		
        private float _audioVolume = 1;
        public float AudioVolume
        {
            get
            {
                return _audioVolume;
            }
            set
            {
				PlayerPrefs.SetFloat(m_volumeAudioKey, value);
				// Zero volume switches audio off, and a rise from zero switches it back on. The
				// check reads _audioVolume before it is updated: going from 0 to 0.5 sets
				// IsAudioActive to true, so the activation event fires before the volume event.
				if(value == 0)IsAudioActive = false;
				else if(_audioVolume == 0) IsAudioActive = true;
                _audioVolume = value;
				if (OnAudioVolumeChangedEvent != null) OnAudioVolumeChangedEvent(value);
            }
        }
        #endregion

		#region constructor and initialize

		private AudioPreferences(){}

		public AudioPreferences(string p_activeAudioKey, string p_volumeAudioKey)
		{
			Initialize(p_activeAudioKey, p_volumeAudioKey);
		}

		public void Initialize(string p_activeAudioKey, string p_volumeAudioKey)
		{
			m_activeAudioKey = p_activeAudioKey;
			m_volumeAudioKey = p_volumeAudioKey;

			// Missing keys default to active and full volume (1) and are written, so the cached
			// values and PlayerPrefs agree.
			if(!PlayerPrefs.HasKey(m_activeAudioKey)) PlayerPrefs.SetInt(m_activeAudioKey, 1);
			_isAudioActive = PlayerPrefs.GetInt(m_activeAudioKey) > 0;
			
			if(!PlayerPrefs.HasKey(m_volumeAudioKey)) PlayerPrefs.SetFloat(m_volumeAudioKey, 1);
			_audioVolume = PlayerPrefs.GetFloat(m_volumeAudioKey);
		}

		#endregion
    }
}
