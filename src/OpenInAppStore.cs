/*
 * Opens the purchase popup once the tutorial is done, unless the shop tutorial flag is set and
 * popup_shop is already stacked.
 */
using UnityEngine;

public class OpenInAppStore : MonoBehaviour 
{
	public void Open()
	{
		if (Session.UserCurrent.TutoState == TutorialState.Done && (!Session.UserCurrent.TutoShop || !PopupSystem.PopupInStack("popup_shop")))
		{
			GoogleAnalyticsV3.instance.LogScreen("IAP List");

			GameObject p = Resources.Load<GameObject>("UIPopupInApp");
			
			if (p != null)
			{
				PopupSystem.CreateAndShowPopup(p, BlurMode.Normal);
			}
		}
	}
}
