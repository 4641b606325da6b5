/*
 * Fills a power panel from a PowerInfo, setting the icon sprites, localized name, separate battle
 * and plan descriptions, and a loading text. Each UI reference is optional and skipped when
 * unassigned. The info is kept in m_powerInfo so PowerPopup can copy it into a popup instance. A
 * null info is stored, but the widgets keep their current content.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// Display information about power
/// </summary>
public class PowerInfoDisplay : MonoBehaviour
{
	public Image m_icon;
	public Image m_icon2;
	public Text m_name;
	public GameObject m_descriptionBattleRoot;
	public Text m_descriptionBattle;
	public Image m_iconBattle;
	public GameObject m_descriptionPlanRoot;
	public Text m_descriptionPlan;
	public Image m_iconPlan;
	public Text m_loading;

	[HideInInspector]
	public PowerInfo m_powerInfo;

	public void SetPowerInfo(PowerInfo p_powerInfo)
	{
		m_powerInfo = p_powerInfo;

		if (m_powerInfo != null)
		{
			if (m_icon != null)
			{
				if (m_powerInfo.m_icon != null)
				{
					m_icon.sprite = m_powerInfo.m_icon;
					m_icon.gameObject.SetActive(true);
				}
				else
				{
					m_icon.gameObject.SetActive(false);
				}
			}

			if (m_icon2 != null)
			{
				// The second icon mirrors the same sprite and is hidden when the power has no
				// icon.
				if (m_powerInfo.m_icon != null)
				{
					m_icon2.sprite = m_powerInfo.m_icon;
					m_icon2.gameObject.SetActive(true);
				}
				else
				{
					m_icon2.gameObject.SetActive(false);
				}
			}

			// An empty name key leaves the previous name text in place.
			if (m_name != null && !string.IsNullOrEmpty(m_powerInfo.m_nameKey))
				m_name.text = LanguageManager.GetStringForKey(m_powerInfo.m_nameKey);

			if (m_descriptionBattle != null)
			{
				// An empty key hides the description's root but leaves its text. This method never
				// reactivates that root.
				if (!string.IsNullOrEmpty(m_powerInfo.m_descriptionBattleKey))
					m_descriptionBattle.text = LanguageManager.GetStringForKey(m_powerInfo.m_descriptionBattleKey);
				else if (m_descriptionBattleRoot != null)
					m_descriptionBattleRoot.SetActive(false);
			}

			if (m_descriptionPlan != null)
			{
				if (!string.IsNullOrEmpty(m_powerInfo.m_descriptionPlanKey))
					m_descriptionPlan.text = LanguageManager.GetStringForKey(m_powerInfo.m_descriptionPlanKey);
				else if (m_descriptionPlanRoot != null)
					m_descriptionPlanRoot.SetActive(false);
			}

			// Both section icons show only when both description keys are present. With only a
			// battle description, both are disabled.
			if (m_iconBattle != null)
				m_iconBattle.enabled = !string.IsNullOrEmpty(m_powerInfo.m_descriptionBattleKey) && !string.IsNullOrEmpty(m_powerInfo.m_descriptionPlanKey);

			if (m_iconPlan != null)
				m_iconPlan.enabled = !string.IsNullOrEmpty(m_powerInfo.m_descriptionBattleKey) && !string.IsNullOrEmpty(m_powerInfo.m_descriptionPlanKey);


			if (m_loading != null)
			{
				// The label is cleared when there is no key, so text from a previous power does
				// not remain.
				if(!string.IsNullOrEmpty(m_powerInfo.m_loadingBattleKey))
					m_loading.text = LanguageManager.GetStringForKey(m_powerInfo.m_loadingBattleKey);
				else
					m_loading.text = string.Empty;

			}
		}
	}
}
