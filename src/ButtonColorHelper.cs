/*
 * Turns a UI button's interactable flag on or off and tints its target graphic with the matching
 * inspector color; while m_button is unassigned the call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonColorHelper : MonoBehaviour
{
	public Button m_button;

	public Color m_enabledColor = new Color(232f / 255f, 68f / 255f, 7f / 255f);

	public Color m_disabledColor = new Color(118f / 255f, 41f / 85f, 143f / 255f);

	public void SetButtonEnabled(bool p_flag)
	{
		if (m_button != null)
		{
			m_button.interactable = p_flag;
			if (p_flag)
			{
				m_button.targetGraphic.color = m_enabledColor;
			}
			else
			{
				m_button.targetGraphic.color = m_disabledColor;
			}
		}
	}
}
