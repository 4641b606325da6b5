/*
 * Sets the label to the localized name of the assigned map on wake.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class MapDisplay : MonoBehaviour {

	public Map DisplayedMap;

	public Text MapNameLabel;

	void Awake () {
		MapNameLabel.text = LanguageManager.GetStringForKey(DisplayedMap.m_nameKey);
	}	
}
