/*
 * Shows the version and build number as "v.version(build)" in a Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildDisplay : MonoBehaviour
{	
	Text _text;

	void Start()
	{	
		_text = GetComponent<Text>();
		_text.text = "v." + Session.Data.m_version + "(" + Session.Data.m_buildVersion + ")";
	}
}
