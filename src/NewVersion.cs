/*
 * Shows the localized new-version text and opens the URL passed to SetVersion, which must be
 * called before OpenUrl.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;
using EVDENIX.Unity;

public class NewVersion : MonoBehaviour
{
	public Text		m_text;
	private string	_url;
	
	public void SetVersion(string p_url)
	{
		_url = p_url;
		m_text.text = LanguageManager.GetStringForKey("newversion.text");
	}
	
	public void OpenUrl()
	{
		Application.OpenURL(_url);
	}
}
