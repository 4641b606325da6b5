/*
 * Checks whether the game-service account signed in on the device matches the account tied to the
 * session user. It runs at start and on each resume. When the service is not connected, it
 * connects first and then repeats the check from the connect callback. A matching id marks the
 * session user as checked, so later calls skip the whole check. A mismatch shows an account-change
 * popup at most once a day, and a response without an id triggers an account link request.
 */
using UnityEngine;
using EVDENIX;
using EVDENIX.Unity;
using System.Collections;

public class ThirdPartyChecker : MonoBehaviour
{
    /// <summary>
    /// This static field is shared by every instance and starts at 0, so the first mismatch is
    /// measured against time zero.
    /// </summary>
    public static int _timestampLastChangeAccount = 0;
    
    void Start()
    {
        CheckThirdPartyConnection();
    }

    void OnApplicationPause(bool paused)
    {
        if(!paused)
        {
            // Clearing the flag on resume forces a fresh check, since the player may have switched
            // accounts while the app was paused.
            Session.UserCurrent.GameServiceChecked = false;
            CheckThirdPartyConnection();
        }
    }

    private void CheckThirdPartyConnection()
    {
        if(Session.UserCurrent.TutoState == TutorialState.Done && !Session.UserCurrent.GameServiceChecked)
        {
            if(!AuthenticationSystem.IsAuthenticate)
            {
                // On success, the connect handler calls this method again, which then takes the
                // authenticated branch.
                AuthenticationSystem.GameServiceConnect(GameServiceConnectionHandler);
            }
            else 
            {
                Debug.Log("ThierdPartyChecker - CheckThirdPartyConnection");
                AuthenticationSystem.GameServiceCheckAccountRequest(GameServiceCheckAccountHandler);
            }
        }
    }

    private void GameServiceConnectionHandler(bool p_success)
    {
        if(p_success)
        {
            CheckThirdPartyConnection();
        }
    }

    public void GameServiceCheckAccountHandler(IDictionary p_values, bool p_success)
    {
        if(p_success)
        {
            if(p_values != null && p_values.Contains("id"))
            {
                string userID = p_values["id"].ToString();
                // On a mismatch the checked flag stays false, so the next resume checks again, but
                // the popup is held back until more than Utils.DAY has passed since it was last
                // shown.
                if (userID != AuthenticationSystem.UserID)
                {
                    float timeChange = Utils.Timestamp(true) - _timestampLastChangeAccount;
                    if(timeChange > Utils.DAY)
                    {
                        _timestampLastChangeAccount = Utils.Timestamp(true);
                        GameObject popupChangeAccount = Instantiate(Resources.Load("UIPopupChangeAccount")) as GameObject;
                        if (p_values.Contains("nick") == true)
                        {
                            popupChangeAccount.GetComponent<ChangeAccount>().SetAccountName(p_values["nick"].ToString());
                        }
                        PopupSystem.ShowPopup(popupChangeAccount, BlurMode.Normal, false);
                    }
                }
                else
                {
                    Session.UserCurrent.GameServiceChecked = true;
                }
            }
            else
            {
                // No id in a successful response leads to a request to link the current account.
                AuthenticationSystem.GameServiceLinkAccountRequest(null);
            }
        }
    }
}
