/*
 * Sets the attached Text once at start to the request environment name and, in parentheses, the
 * setting name.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class RequestConfigDisplay : MonoBehaviour 
{
	Text _text;
	
	// Use this for initialization
	void Start () 
	{
		_text = GetComponent<Text>();
		_text.text = RequestManager.EnvironmentName + " ("+RequestManager.Instance.SettingName+")";
	}
}
