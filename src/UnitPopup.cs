/*
 * Opens a details popup for the unit held by this object's UnitDataDisplay, only once the tutorial
 * is done, and logs an analytics screen view before filling the popup.
 */
using UnityEngine;

public class UnitPopup : MonoBehaviour
{
    public GameObject m_button;
    public GameObject m_popup;

    public void Display()
    {
        UnitDataDisplay data = GetComponent<UnitDataDisplay>();

        if (data != null && data.m_unit != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            GameObject popUp = GameObject.Instantiate(m_popup) as GameObject;
            UnitDataDisplay script = popUp.GetComponent<UnitDataDisplay>();

			if (script != null)
			{
				// Custom dimension 4 carries the unit's name key.
				GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder().SetScreenName("Hero Details").SetCustomDimension(4, data.m_unit.m_nameKey));

				script.SetUnitData(data.m_unit, true);
			}
            // The popup is shown even if it lacks a UnitDataDisplay, in which case it stays
            // unfilled.
            PopupSystem.ShowPopup(popUp, BlurMode.Normal, false);
        }
    }
}
