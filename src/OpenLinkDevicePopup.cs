/*
 * Opens the configured popup only after checking that the player is authenticated and that the
 * linked third-party account maps back to the current user. The check uses two batched server
 * requests, and each step continues in the previous request's callback. Any failing check shows a
 * localized error popup instead, while a failed request shows nothing.
 */
using EVDENIX.Unity;
using System.Collections;
using System.Collections.Generic;

public class OpenLinkDevicePopup : OpenPopup
{
    private enum LinkDeviceErrorType
    {
        NoThirdParty,
        ThirdPartyNotYetLinked,
        ThirdPartyBadLink
    }

    public OpenLinkDevicePopup()
    {
    }

    public void Open()
    {
        if (AuthenticationSystem.IsAuthenticate == false)
        {
            ShowError(LinkDeviceErrorType.NoThirdParty);
            return;
        }

        RequestManager.BatchEvent("third_party_authentication_get", null, (values, success) => IsAccountLinked(values, success));
        RequestManager.BatchSend();
    }

    private void IsAccountLinked(IDictionary p_values, bool p_success)
    {
        // When p_success is false nothing happens, so the user sees neither the popup nor an
        // error.
        if (p_success == true)
        {
            // The account counts as linked if either apple_player_id or google_user_id is present,
            // non-null and non-empty as text.
            if (((p_values.Contains("apple_player_id") == true && p_values["apple_player_id"] != null && p_values["apple_player_id"].ToString().Length > 0) == true)
                || ((p_values.Contains("google_user_id") == true && p_values["google_user_id"] != null && p_values["google_user_id"].ToString().Length > 0) == true))
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                // Only the Google id is forwarded to the check request; with an Apple link alone
                // the dictionary is sent empty.
                if (p_values.Contains("google_user_id") && p_values["google_user_id"] != null)
                    dict["google_user_id"] = p_values["google_user_id"].ToString();

                RequestManager.BatchEvent("third_party_authentication_check", dict, (values, success) => IsAccountChecked(values, success));
                RequestManager.BatchSend();
            }
            else
            {
                ShowError(LinkDeviceErrorType.ThirdPartyNotYetLinked);
            }
        }
    }

    private void IsAccountChecked(IDictionary p_values, bool p_success)
    {
        if (p_success)
        {
            string id = null;
            if (p_values.Contains("id") && p_values["id"] != null)
            {
                id = p_values["id"].ToString();
            }

            // A missing or null id never matches a non-null UserID, so it falls through to the
            // bad-link error.
            if (AuthenticationSystem.UserID.Equals(id))
            {
                PopupSystem.CreateAndShowPopup(m_popup, m_blurMode);
            }
            else
            {
                ShowError(LinkDeviceErrorType.ThirdPartyBadLink);
            }
        }
    }

    private void ShowError(LinkDeviceErrorType p_error)
    {
        string errorName = null;

        switch (p_error)
        {
            case LinkDeviceErrorType.NoThirdParty:
                errorName = "settings.linkdevice.mustAuth";
                break;
            case LinkDeviceErrorType.ThirdPartyNotYetLinked:
                errorName = "settings.linkdevice.mustLink";
                break;
            case LinkDeviceErrorType.ThirdPartyBadLink:
                errorName = "settings.linkdevice.badLink";
                break;
        }

        if (errorName != null)
        {
            // The GP suffix is appended to every key, so for example settings.linkdevice.mustAuth
            // is looked up as settings.linkdevice.mustAuthGP.
            errorName += "GP";
            ErrorDisplay ed = ErrorDisplay.ShowErrorPopup(BlurMode.Normal);
            ed.SetTitleString(LanguageManager.GetStringForKey("settings.linkdevice.popTtl"));
            ed.SetErrorString(LanguageManager.GetStringForKey(errorName));
        }
    }
}
