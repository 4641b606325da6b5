/*
 * Runs the new-device side of account linking: the player types a code from the old device and,
 * after confirming, this device switches to that account. Submitting connects the game service,
 * gathers its auth data and sends link_device_check_link_code. A reply with a nick opens
 * LinkDeviceConfirmPopup, and confirming sends link_device_link with the same code. On success the
 * returned credentials replace the local ones and the session reboots. The panel is hidden while a
 * request runs and shown again on failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Valteren.Game;
using EVDENIX;
using EVDENIX.Unity;

public class LinkNewDeviceDisplay : MonoBehaviour
{
	public InputField m_newDeviceInputField;
	public ButtonColorHelper m_newDeviceButton;		//used only to disable or enable the confimration button
	public GameObject m_loader;

	private string _newAccountNick;
	
	private void ShowLoading(bool p_flag)
	{
		if(m_loader != null)
		{
			m_loader.SetActive(p_flag);
		}
	}
	
	public void Display()
	{
		gameObject.SetActive(true);
		InputFieldValueChange();
	}
	
	/// <summary>
	/// Keeps the confirm button disabled while the field is empty; Display calls it so the button
	/// matches any text already present.
	/// </summary>
	public void InputFieldValueChange()
	{
		if(m_newDeviceButton != null)
		{
			m_newDeviceButton.SetButtonEnabled(!string.IsNullOrEmpty(m_newDeviceInputField.text));
		}
	}
	
	public void InputFieldValidation()
	{
		AuthenticationSystem.GameServiceConnect(GoogleAuthTokenRefreshed);
		ShowLoading(true);
	}

	/// <summary>
	/// Moves on to the code check only if the game-service connection succeeded; otherwise it shows
	/// a must-authenticate error.
	/// </summary>
	private void GoogleAuthTokenRefreshed(bool p_success)
	{
		ShowLoading(false);

		if(p_success)
		{
			LaunchCheckCodeRequest();
		}
		else
		{
			ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
			errorPopup.SetErrorString(LanguageManager.GetStringForKey("settings.linkdevice.mustAuthGP"));
			errorPopup.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
		}
	}

	private void LaunchCheckCodeRequest()
	{
		AuthenticationSystem.GetGameServiceAuthData(LaunchCheckCodeRequestAsync);
	}

	private void LaunchCheckCodeRequestAsync(bool result, Dictionary<string, object> gameServiceAuthData)
	{
		// Spaces are stripped, so a code typed as displayed on the old device, such as "ABCD
		// 1234", is sent as "ABCD1234".
		string code = m_newDeviceInputField.text.Replace(" ", string.Empty);
		Dictionary<string, object> dict = new Dictionary<string, object> {
			{"link_code", code}
		};

		// Auth fields are added only when auth data was obtained; otherwise the request carries
		// the code alone.
		if(result)
		{
			dict["auth_type"] = "google_account";
			dict["auth_data"] = gameServiceAuthData;
		}

		RequestManager.BatchEvent("link_device_check_link_code", dict, delegate(IDictionary p_dictionary, bool p_success)
		{
			OnLinkCodeChecked(p_dictionary, p_success);
		});
		RequestManager.BatchSend();

		gameObject.SetActive(false);
		ShowLoading(true);
	}

	private void OnLinkCodeChecked(IDictionary p_dictionary, bool p_success)
	{
		if(p_success)
		{
			//success
			if(p_dictionary.Contains("nick") && p_dictionary["nick"] != null)
			{
				string name = p_dictionary["nick"].ToString();
				LinkDeviceConfirmPopup popup = LinkDeviceConfirmPopup.ShowPopup();
				popup.m_resultAction += HandleConfirmation;
				// In the localized text, [IGN] becomes the nick of the account being taken over
				// and [IGN LOST] becomes the current nick.
				popup.m_text.text = LanguageManager.GetStringForKey("settings.linkdevice.confirm").Replace("[IGN]", name).Replace("[IGN LOST]", Session.UserCurrent.NickName);
			}
		}
		else
		{
			// Server code 616 gets its own localized message, and any other failure goes to the
			// generic error popup.
			if(p_dictionary != null && p_dictionary.Contains("code") && p_dictionary["code"].ToString() == "616")
			{
				ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
				string key = "settings.linkdevice.badPtf";
				key += "GP";

				errorPopup.SetErrorString(LanguageManager.GetStringForKey(key));
				errorPopup.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
			}
			else
			{
				ErrorDisplay.DisplayPopupError(p_dictionary, false);
			}

			//set active after because DisplayPopupError can throw the last popup
			gameObject.SetActive(true);
		}
		
		ShowLoading(false);
	}

	private void HandleConfirmation(bool p_confirm)
	{
		if(p_confirm)
		{
			AuthenticationSystem.GetGameServiceAuthData(HandleConfirmationAsync);
		}
		else
		{
			PopupSystem.ClosePopup();
		}
	}
	
	private void HandleConfirmationAsync(bool result, Dictionary<string, object> gameServiceAuthData)
	{
		string code = m_newDeviceInputField.text.Replace(" ", string.Empty);
		Dictionary<string, object> dict = new Dictionary<string, object> {
			{"link_code", code}
		};
		
		if(result)
		{
			dict["auth_data"] = gameServiceAuthData;
			dict["auth_type"] = "google_account";
		}

		RequestManager.BatchEvent("link_device_link", dict, delegate(IDictionary p_dictionary, bool p_success)
		{
			OnSwitchAccount(p_dictionary, p_success);
		});
		RequestManager.BatchSend();
		ShowLoading(true);
	}
	
	private void OnSwitchAccount(IDictionary p_dictionary, bool p_success)
	{
		if(p_success)
		{
			// Stores the returned id, password and nick and clears the game-service auth data, all
			// before Session.Reboot restarts the session.
			AuthenticationSystem.UserID = p_dictionary["id"].ToString();
			AuthenticationSystem.UserPassword = p_dictionary["password"].ToString();
			AuthenticationSystem.ClearGameServiceAuthData();

			Session.UserCurrent.NickName = p_dictionary["nick"].ToString();
			Session.UserCurrent.SaveLocal();
			Session.Reboot(true, false, true);
		}
		else
		{
			ErrorDisplay.DisplayPopupError(p_dictionary, false);
			gameObject.SetActive(true);
		}
		
		ShowLoading(false);
	}
}
