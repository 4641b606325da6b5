/*
 * Drives the settings screen: toggles for music, sounds and recording, nickname editing, help, and
 * outside links. Each toggle flips its global flag and refreshes labels through UpdateDisplay,
 * which also runs on Start and on every enable. Renaming sets the new name locally first and sends
 * it to the server, and EditNameHandler restores the old name on failure.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;
using System.Security.Cryptography;

public class GameSettings : MonoBehaviour 
{
	public InputField m_inputField;
	public Text m_musicOnOff;
	public Text m_soundsOnOff;
    public Text m_recordOnOff;
	public Text m_name;
	public Text m_placeHolder;

    public GameObject m_recordOption;
    public GameObject m_helpOption;
    public GameObject m_linkDevice;

    public Text m_textLanguage;

    private string _nickNameTemp;
	private GameObject _loading;

    void Start()
    {
        // Logs the screen view once per Start, while labels refresh on every enable.
        GoogleAnalyticsV3.instance.LogScreen("Settings");

        UpdateDisplay();
    }

    void OnEnable()
    {
        UpdateDisplay();
    }

    /// <summary>
    /// Each field is optional, and null references are skipped.
    /// </summary>
    void UpdateDisplay()
    {
        if (m_musicOnOff != null)
        {
            m_musicOnOff.text = AudioGlobalEmitter.MusicEnabled ? LanguageManager.GetStringForKey("common.on") : LanguageManager.GetStringForKey("common.off");
        }

        if (m_soundsOnOff != null)
        {
            m_soundsOnOff.text = AudioGlobalEmitter.SoundsEnabled ? LanguageManager.GetStringForKey("common.on") : LanguageManager.GetStringForKey("common.off");
        }

        if (m_recordOnOff != null)
        {
            m_recordOnOff.text = ReplayKitSystem.RecordEnabled ? LanguageManager.GetStringForKey("common.on") : LanguageManager.GetStringForKey("common.off");
        }

        if (m_recordOption != null)
        {
            // The record option is hidden every time, whatever RecordEnabled holds.
            m_recordOption.SetActive(false);
        }

        if (m_name != null)
        {
            m_name.text = Session.UserCurrent.NickName;
        }

        if (m_placeHolder != null)
        {
            m_placeHolder.text = Session.UserCurrent.NickName;
        }

        if (m_inputField != null)
        {
            m_inputField.text = Session.UserCurrent.NickName;
        }

        if (m_linkDevice != null)
        {
            // The device-link option is hidden when the request URL contains a particular beta
            // server host.
            if (RequestManager.Url != null && RequestManager.Url.Contains("beta.game-server.example"))
            {
                m_linkDevice.SetActive(false);
            }
        }

        if (m_textLanguage != null)
        {
            // The localization key uses the current language name with spaces removed.
            m_textLanguage.text = LanguageManager.GetStringForKey("lang." + LanguageManager.CurrentLanguage.ToString().Replace(" ", string.Empty));
        }
    }

    public void DisplayHelp()
    {
        GoogleAnalyticsV3.instance.LogScreen("Help");

        HelpshiftManager.ShowFAQ();
    }

    public void SwitchMusic()
    {
        AudioGlobalEmitter.MusicEnabled = !AudioGlobalEmitter.MusicEnabled;
        UpdateDisplay();
    }

    public void SwitchSounds()
    {
        AudioGlobalEmitter.SoundsEnabled = !AudioGlobalEmitter.SoundsEnabled;
        UpdateDisplay();
    }

    public void SwitchRecord()
    {
        ReplayKitSystem.RecordEnabled = !ReplayKitSystem.RecordEnabled;
        UpdateDisplay();
    }

    public void EditName()
    {
        // Reads the name from m_name, trims only spaces, and acts only for a changed name of at
        // least 3 characters.
        string l_name = m_name.text.Trim(new char[] {' '});

        if (l_name != Session.UserCurrent.NickName && l_name.Length >= 3)
        {
            // A loading overlay is shown until the server answers.
            _loading = Instantiate(Prefabs.LoadingBattleResult) as GameObject;

            // Keeps the old name so EditNameHandler can roll back.
            _nickNameTemp = Session.UserCurrent.NickName;
            Session.UserCurrent.NickName = l_name;

            Session.EditName(EditNameHandler, l_name);
        }
	}

    public void EditNameHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            Session.UserCurrent.NickName = _nickNameTemp;
            UpdateDisplay();

            ErrorDisplay.DisplayPopupError(p_values, false);
        }

        // The loading overlay is removed on success and failure alike.
        if (_loading != null)
        {
            Destroy(_loading);
        }
    }


	public void OpenTwitter()
    {
		Application.OpenURL("https://twitter.com/ExampleGameStudio");
    }

	public void OpenFacebook()
    {
		Application.OpenURL("https://www.facebook.com/ExampleGameStudio");
    }
}
