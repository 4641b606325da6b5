/*
 * Fronts AkSoundEngine for the game. Start waits until PathManager is initialized, loads two
 * banks, then restores the music and sound toggles from audio.dat. Static helpers post events on
 * the listener object, which Update keeps where the screen-centre camera ray meets a horizontal
 * plane at height 5. The toggle setters save changes and post on/off events, while SetMusic and
 * StartAmbiance skip repeats using state that a RebootEvent clears. All static members go through
 * _instance, set in Awake; PostEvent does nothing before then, but StartAmbiance and SetMusic need
 * the instance to exist.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using MiniJSON;

public class AudioGlobalEmitter : MonoBehaviour
{
    static AudioGlobalEmitter _instance;
    public static AudioGlobalEmitter Instance
    {
        get { return _instance; }
    }

    uint _bankId;
    public Transform m_listener;
    string _currentMusic;
    bool _ambiance;

    /// <summary>
    /// Horizontal plane with an upward normal passing through height 5.
    /// </summary>
    static Plane _groundPlane = new Plane(Vector3.up, new Vector3(0, 5, 0));

    #region UnityCallback

    void Awake()
    {
        _instance = this;
        NotificationSystem.Subscribe(this, false);
    }

    bool _soundsEnabled;
    bool _musicEnabled;

    /// <summary>
    /// Reads true when there is no instance, and setting it without an instance does nothing. The
    /// file is saved only on a real change, but the on/off event is posted on every set.
    /// </summary>
    public static bool SoundsEnabled
    {
        get
        {
            if (_instance != null)
            {
                return _instance._soundsEnabled;
            }
            return true;
        }
        set
        {
            if (_instance != null)
            {
                if (_instance._soundsEnabled != value)
                {
                    _instance._soundsEnabled = value;
                    _instance.SaveLocal();
                }
                PostEvent(_instance._soundsEnabled ? "Misc_SFX_On" : "Misc_SFX_Off");
            }
        }
    }

    public static bool MusicEnabled
    {
        get
        {
            if (_instance != null)
            {
                return _instance._musicEnabled;
            }
            return true;
        }
        set
        {
            if (_instance != null)
            {
                if (_instance._musicEnabled != value)
                {
                    _instance._musicEnabled = value;
                    _instance.SaveLocal();
                }
                PostEvent(_instance._musicEnabled ? "Misc_Music_On" : "Misc_Music_Off");
            }
        }
    }

    public void HandleEvent(RebootEvent p_event)
    {
        if (_instance != null)
        {
            _instance._currentMusic = null;
            _instance._ambiance = false;
        }    
    }

    /// <summary>
    /// Both flags are reset to true, then stored values go through the public setters, so loading
    /// can rewrite the file and always posts the on/off events for stored keys. bool.Parse throws
    /// on text other than true or false.
    /// </summary>
    public void LoadLocal()
    {
        _musicEnabled = true;
        _soundsEnabled = true;
        string dataPath = PathManager.PersistentDataPath + "audio.dat";
        if (File.Exists(dataPath))
        {
            string serialization = File.ReadAllText(dataPath);
            IDictionary data = MiniJSON.Json.Deserialize(serialization) as IDictionary;
            if (data != null)
            {
                if (data.Contains("music"))
                {
                    MusicEnabled = bool.Parse(data ["music"].ToString());
                }
                if (data.Contains("sounds"))
                {
                    SoundsEnabled = bool.Parse(data ["sounds"].ToString());
                }
            }
        }
    }

    /// <summary>
    /// bool.ToString writes True or False, which LoadLocal parses back.
    /// </summary>
    public void SaveLocal()
    {
        string dataPath = PathManager.PersistentDataPath + "audio.dat";
        if (File.Exists(dataPath))
        {
            File.Delete(dataPath);
        }
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("music", _musicEnabled.ToString());
        data.Add("sounds", _soundsEnabled.ToString());
        string serialization = Json.Serialize(data);
        File.WriteAllText(dataPath, serialization);
    }

    /// <summary>
    /// The do-while waits at least one frame even if PathManager is already ready. Both banks write
    /// into _bankId, so it ends holding the second bank's id.
    /// </summary>
    IEnumerator Start()
    {
        do
        {
            yield return new WaitForEndOfFrame();
        } while(PathManager.IsInitialized == false);

        AkSoundEngine.LoadBank("Init", -1, out _bankId);
        AkSoundEngine.LoadBank("UnityWwiseSB", -1, out _bankId);

        LoadLocal();
    }

    void Update()
    {
        if (Camera.main != null)
        {
            float enter;
            Ray cameraRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
            // The Raycast result is not checked; the listener is placed at whatever distance it
            // reports. m_listener must be assigned once a main camera exists.
            _groundPlane.Raycast(cameraRay, out enter);
            m_listener.position = cameraRay.GetPoint(enter); 
        }
    }

    void OnDestroy()
    {
        AkSoundEngine.StopAll();
    }
    #endregion
    #region Methods
    public static void PostEvent(string p_event)
    {
        if (Instance != null && Instance.m_listener != null)
        {
            AkSoundEngine.PostEvent(p_event, Instance.m_listener.gameObject);
        }      
    }

    /// <summary>
    /// The parameter is set globally rather than on a game object, so only the instance has to
    /// exist.
    /// </summary>
    public static void SetRTPCValue(string p_RTPCValue, float p_value)
    {
        if (Instance != null)
        {
            AkSoundEngine.SetRTPCValue(p_RTPCValue, p_value);
        }
    }

    public static void StartAmbiance()
    {
        if (_instance._ambiance == false)
        {
            _instance._ambiance = true;
            PostEvent("Amb_Start");
        }
    }

    /// <summary>
    /// Posting the same music name again does nothing unless p_force is set; a RebootEvent clears
    /// the name so the next call posts.
    /// </summary>
    public static void SetMusic(string p_music, bool p_force = false)
    {
        if (p_music != _instance._currentMusic || p_force)
        {
            _instance._currentMusic = p_music;
            PostEvent(p_music);
        }
    }

    /// <summary>
    /// Posts on the given object and needs no instance, only a non-null game object.
    /// </summary>
    public static void PostEvent(string p_event, GameObject p_gameObject, string p_eventOnDestroy = null)
    {
        if (p_gameObject != null)
        {
            AkSoundEngine.PostEvent(p_event, p_gameObject);
        }
    }
    #endregion
}
