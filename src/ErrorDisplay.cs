/*
 * Builds the error popup that reports a failed request and can reboot the session when it is
 * closed. The static DisplayPopupError overloads read a numeric code from a response dictionary,
 * pass over a small set of codes, and otherwise create the popup through ShowErrorPopup. They fill
 * the popup's text from LanguageManager keys of the form "requesterror.<code>", with an optional
 * ".title" variant. The m_reboot flag set at display time is what OnClick reads later to decide
 * whether to reboot.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class ErrorDisplay : MonoBehaviour
{
	public Text 	m_title, m_text;
	public bool		m_reboot;

	/// <summary>
	/// The popup is always shown with BlurMode.NoBlur, whatever is passed in; the returned
	/// component is null if the prefab lacks an ErrorDisplay.
	/// </summary>
	public static ErrorDisplay ShowErrorPopup ( BlurMode p_blur = BlurMode.Normal )
	{
		GameObject popup = Instantiate (Prefabs.PopupRequestError);
		PopupSystem.ShowPopup (popup, BlurMode.NoBlur, false);

		return popup.GetComponent< ErrorDisplay > ();
	}

	public static void DisplayPopupError (int errorCode, bool p_reboot)
	{
		// This stays the message when no localized string exists for the code, e.g. "Unknown error
		// -1" for a response without a "code".
		string	errorString = "Unknown error " + errorCode.ToString ();

		ErrorDisplay popupError = ShowErrorPopup (BlurMode.NoBlur);

		if (popupError != null)
		{
            if (EVDENIX.Unity.LanguageManager.HasStringForKey ("requesterror." + errorCode))
            {
                errorString = EVDENIX.Unity.LanguageManager.GetStringForKey ("requesterror." + errorCode.ToString ());
            }

            if (EVDENIX.Unity.LanguageManager.HasStringForKey ("requesterror." + errorCode.ToString() + ".title"))
            {
                string title = EVDENIX.Unity.LanguageManager.GetStringForKey ("requesterror." + errorCode.ToString() + ".title");
                popupError.SetTitleString(title);
            }

            popupError.SetErrorString (errorString);
			popupError.m_reboot = p_reboot;
		}
	}

	/// <summary>
	/// Returns false for codes 408, 603, 401 and 604, which show no popup, and true when a popup
	/// was requested. A non-numeric "code" makes int.Parse throw.
	/// </summary>
	public static bool DisplayPopupError (IDictionary p_values, bool p_reboot = false)
	{
		int errorCode = -1;

		if (p_values != null)
		{
			if (p_values.Contains ("code"))
			{
				errorCode = int.Parse ( p_values[ "code" ].ToString () );
			}
		}

		if (errorCode == 408 || errorCode == 603 || errorCode == 401 || errorCode == 604)
		{
			return false;
		}
		else
		{
			DisplayPopupError (errorCode, p_reboot);
			return true;
		}
		
	}
	
	public void SetTitleString (string p_title)
	{
		// The title label is optional on the prefab, so a missing one is skipped.
		if (m_title != null) 
		{
			m_title.text = p_title;
		}
	}

	public void SetErrorString (string p_error)
	{
		m_text.text = p_error;
	}

	/// <summary>
	/// Any code without its own localized entry falls back to the "requesterror.common" string.
	/// </summary>
	public void SetError (string p_code)
	{
        if (EVDENIX.Unity.LanguageManager.HasStringForKey ("requesterror." + p_code))
		{
			m_text.text = EVDENIX.Unity.LanguageManager.GetStringForKey ("requesterror." + p_code);
		}
		else 
		{
			m_text.text = EVDENIX.Unity.LanguageManager.GetStringForKey ("requesterror." + "common");
		}
	}

	public void OnClick ()
	{
		// Only popups opened with p_reboot set trigger a session reboot when clicked; others just
		// close.
		if (m_reboot)
		{
			Session.Reboot (true);
		}
	}
}
