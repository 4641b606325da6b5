/*
 * Fills a feature-unlocked panel: its title, text and icon are looked up with keys built by
 * appending the feature name to fixed prefixes.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;
using EVDENIX.Unity;

public class FeatureUnlockedDisplay : MonoBehaviour 
{
	public Text m_title;
	public Text m_text;
	public Image m_icon;
	
	public void SetFeatureUnlocked(string p_featureName)
	{
		m_title.text = LanguageManager.GetStringForKey("featureunlocked.title." + p_featureName);
		m_text.text = LanguageManager.GetStringForKey("featureunlocked.text." + p_featureName);
		m_icon.sprite = SpriteCollection.Get("featureunlocked." + p_featureName);
	}
}
