/*
 * Yes/no popup for confirming an account link. ShowPopup instantiates the
 * UIPopupConfirmLinkAccount prefab from Resources, shows it through PopupSystem without blur, and
 * returns its component so the caller can set m_text and subscribe to m_resultAction. The buttons
 * raise that event with true or false; the popup never closes itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LinkDeviceConfirmPopup : MonoBehaviour
{
	public Text m_text;
	
	public event System.Action<bool> m_resultAction;
	
	public static LinkDeviceConfirmPopup ShowPopup(BlurMode p_blurMode = BlurMode.Normal)
	{
		GameObject popupPrefab = (GameObject)Resources.Load("UIPopupConfirmLinkAccount");
		GameObject popupObject = Instantiate(popupPrefab) as GameObject;
		
		PopupSystem.ShowPopup(popupObject, BlurMode.NoBlur, false);
		
		return popupObject.GetComponent<LinkDeviceConfirmPopup>();
	}
	
	public void CancelButtonClick()
	{
		Confirm(false);
	}
	
	public void ConfirmButtonClick()
	{
		Confirm(true);
	}

	private void Confirm(bool p_confirm)
	{
		if(m_resultAction!=null)
		{
			m_resultAction(p_confirm);
		}
	}
}
