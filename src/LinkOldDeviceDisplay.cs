/*
 * Runs the old-device side of account linking: it gets a link code from the server and shows it
 * with a live expiry countdown. Display either reshows a code already held or hides itself,
 * connects the game service and sends link_device_link_code for the chosen target platform.
 * OnLinkCodeReceived stores the code and expiry, then calls Display again, which now shows the
 * panel. Update redraws the countdown each frame. Once the expiry passes, it forgets the code and
 * replaces the open popup with an expired-code error.
 */
using EVDENIX;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class LinkOldDeviceDisplay : MonoBehaviour
{
	public enum TargetPlatform
	{
		GameCenter = 0,
		GooglePlay,
		EME
	}
	
	public InputField m_oldDeviceInputField;
	public Text m_expirationCodeText;
	public GameObject m_loader;
	
	private TargetPlatform _targetPlatform;
	private string _oldDeviceLinkCode;
	/// <summary>
	/// Expiry as a timestamp comparable with Utils.Timestamp(); -1 means no code is held.
	/// </summary>
	private int _linkCodeExpiration = -1;

	private void ShowLoading(bool p_flag)
	{
		if(m_loader != null)
		{
			m_loader.SetActive(p_flag);
		}
	}
	
	private void Update()
	{
		if(!string.IsNullOrEmpty(_oldDeviceLinkCode) && _linkCodeExpiration >= 0)
		{
			// Example: an expiry of 1000 with a current timestamp of 940 passes 60 to
			// TimerDisplay.StringForTime.
			m_expirationCodeText.text = LanguageManager.GetStringForKey("settings.linkdevice.codeExpire").Replace("[1]", TimerDisplay.StringForTime(_linkCodeExpiration - Utils.Timestamp()));
		}
		else
		{
			m_expirationCodeText.text = string.Empty;
		}

		// Resetting the expiry to -1 makes this branch run only once per expired code.
		if(_linkCodeExpiration >= 0 && _linkCodeExpiration - Utils.Timestamp() <= 0)
		{
			_oldDeviceLinkCode = null;
			_linkCodeExpiration = -1;
			
			PopupSystem.ClosePopup();
			ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
			errorPopup.SetErrorString(LanguageManager.GetStringForKey("settings.linkdevice.hasExpired"));
			errorPopup.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
		}
	}
	
	public void Display(TargetPlatform p_targetPlatform)
	{
		_targetPlatform = p_targetPlatform;
		bool hasCode = !string.IsNullOrEmpty(_oldDeviceLinkCode);

		gameObject.SetActive(hasCode);
		
		if(hasCode)
		{
			//already get a code, don't require another one, just show it
			InputFieldValueChange();
		}
		else
		{
			ShowLoading(true);
			AuthenticationSystem.GameServiceConnect(GoogleAuthTokenRefreshed);
		}
	}
	
	public void InputFieldValueChange()
	{
		// Writes the stored code back into the field, so it shows the server code rather than
		// anything the player typed.
		if(m_oldDeviceInputField != null && _oldDeviceLinkCode != null)
		{
			m_oldDeviceInputField.text = _oldDeviceLinkCode;
		}
	}

	private void GoogleAuthTokenRefreshed(bool p_success)
	{
		ShowLoading(false);

		if(p_success)
		{
			LaunchGetLinkCodeRequest();
		}
		else
		{
			ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
			errorPopup.SetErrorString(LanguageManager.GetStringForKey("settings.linkdevice.mustAuthGP"));
			errorPopup.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
		}
	}

	private void LaunchGetLinkCodeRequest()
	{
		AuthenticationSystem.GetGameServiceAuthData(LaunchGetLinkCodeRequestAsync);
	}

	private void LaunchGetLinkCodeRequestAsync(bool result, Dictionary<string, object> gameServiceAuthData)
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		
		string target_platform = string.Empty;
		switch(_targetPlatform)
		{
		case TargetPlatform.GameCenter:
			target_platform = "apple_game_center";
			break;
		case TargetPlatform.GooglePlay:
			target_platform = "google_account";
			break;
		case TargetPlatform.EME:
			target_platform = "eme_account";
			break;
		}
		
		dict["target_platform"] = target_platform;
		// The auth fields are always sent, whatever result is.
		dict["auth_type"] = "google_account";
		dict["auth_data"] = gameServiceAuthData;
		
		RequestManager.BatchEvent("link_device_link_code", dict, delegate(IDictionary p_dictionary, bool p_success)
		{
			OnLinkCodeReceived(p_dictionary, p_success);
		});
		RequestManager.BatchSend();
		ShowLoading(true);
	}

	private System.Collections.Generic.IEnumerable<string> Split(string str, int chunkSize)
	{
		// Returns Length / chunkSize whole chunks and drops any remainder, which is why the caller
		// splits only lengths divisible by 4.
		return Enumerable.Range(0, str.Length / chunkSize).Select(i => str.Substring(i * chunkSize, chunkSize));
	}

	private void OnLinkCodeReceived(IDictionary p_dictionary, bool p_success)
	{
		if(p_success)
		{
			//success
			if(p_dictionary.Contains("link_code") && p_dictionary["link_code"] != null)
			{
				_oldDeviceLinkCode = p_dictionary["link_code"].ToString();

				//the code is of 8 characters, cut it in 2 parts
				if(_oldDeviceLinkCode.Length % 4 == 0)
				{
					// Example: "ABCD1234" becomes "ABCD 1234".
					_oldDeviceLinkCode = string.Join(" ", Split(_oldDeviceLinkCode, 4).ToArray());
				}
			}
			
			if(p_dictionary.Contains("link_code_expire_at") && p_dictionary["link_code_expire_at"] != null)
			{
				_linkCodeExpiration = int.Parse(p_dictionary["link_code_expire_at"].ToString());
			}

			Display(_targetPlatform);
		}
		else
		{
			PopupSystem.ClosePopup();

			// Server code 611 shows a message whose key ends in GC, GP or EME, depending on the
			// target platform; other failures use the generic popup.
			if(p_dictionary != null && p_dictionary.Contains("code") && p_dictionary["code"].ToString() == "611")
			{
				ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
				string key = "settings.linkdevice.linked";
				switch(_targetPlatform)
				{
				case TargetPlatform.GameCenter:
					key += "GC";
					break;
				case TargetPlatform.GooglePlay:
					key += "GP";
					break;
				case TargetPlatform.EME:
					key += "EME";
					break;
				}
				errorPopup.SetErrorString(LanguageManager.GetStringForKey(key));
				errorPopup.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
			}
			else
			{
				ErrorDisplay.DisplayPopupError(p_dictionary, false);
			}
		}
		
		ShowLoading(false);
	}
}
