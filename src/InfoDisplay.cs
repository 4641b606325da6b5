/*
 * Writes text into the info label, doing nothing while no label is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoDisplay : MonoBehaviour
{
	public Text m_info;

	public void SetInfo(string p_text)
	{
		if (m_info != null)
		{
			m_info.text = p_text;
		}
	}
}
