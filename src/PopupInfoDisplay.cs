/*
 * Spawns the info popup prefab and fills its title and description with localized strings passed
 * through IconQuads.WriteQuadsClass. It then registers the popup through PopupSystem.AddPopup, so
 * closing it deactivates it rather than destroying it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupInfoDisplay : MonoBehaviour {
	
	public Text TitleLabel;
	public Text DescriptionLabel;
	
	#region Public Methods

	public static void DisplayInfo(string p_title, string p_description)
	{
		GameObject go = Instantiate(Prefabs.PopupInfo);
		PopupInfoDisplay infoDisplay = go.GetComponent<PopupInfoDisplay>();
		
		infoDisplay.UpdateInfo(p_title,p_description);
		
		PopupSystem.AddPopup(go);
	}

	public void UpdateInfo(string p_title, string p_description)
	{
        TitleLabel.text = IconQuads.WriteQuadsClass(EVDENIX.Unity.LanguageManager.GetStringForKey(p_title));
        DescriptionLabel.text = IconQuads.WriteQuadsClass(EVDENIX.Unity.LanguageManager.GetStringForKey(p_description));
	}
	#endregion
}
