/*
 * Shows a unit's level as text, swaps the icon to a completed sprite and shows a badge once the
 * unit has reached its maximum level, and hides the root when no unit is given. Awake saves the
 * icon's starting color so it can be restored after a null unit cleared it. Awake also gives the
 * badge its own material copy, so SetEnabled can desaturate it without changing other images that
 * share the material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LevelDisplay : MonoBehaviour
{
	public GameObject m_levelRoot;
	public Text m_level;
	public Image m_levelIcon;
	public Sprite m_levelIconCompleted;
	public Image m_maxLevelReachedImage;
	public Color m_levelColorCompleted = new Color(0.46666667f, 0.07058824f, 0.003921569f);

	private Color _levelIconColor = Color.white;

	private void Awake()
	{
		if (m_levelIcon != null)
			_levelIconColor = m_levelIcon.color;

		if (m_maxLevelReachedImage != null)
			m_maxLevelReachedImage.material = Instantiate<Material>(m_maxLevelReachedImage.material);
	}

	public void ShowLevel(bool p_show)
	{
		if (m_level != null)
			m_level.gameObject.SetActive(p_show);
	}

	public void SetEnabled(bool p_enabled)
	{
		// Does nothing unless the badge exists and its material has a _Desaturate property.
		if (m_maxLevelReachedImage != null && m_maxLevelReachedImage.material.HasProperty("_Desaturate"))
		{
			m_maxLevelReachedImage.material.SetFloat("_Desaturate", p_enabled == true ? 0 : 1);

			if (!p_enabled)
				m_maxLevelReachedImage.color = Color.grey;
			else 
				m_maxLevelReachedImage.color = Color.white;
		}
	}

	public void UpdateWithUnit(UnitData p_unit, bool p_prefix = false)
	{
		bool maxLevel = true;
		if (p_unit != null)
		{
			bool isMaxLevelReached = UnitEvolutionsContainer.MaxLevelReached(p_unit);

			if (m_level != null)
			{
				//fix for too low player level at start
				var level = Mathf.Max(1,UnitEvolutionsContainer.GetUnitLevel(p_unit));
				
				// The level is clamped to at least 1, so a unit at level 0 displays "1".
				string levelString = level.ToString();
				// With the prefix, the "[1]" token in the localized "common.level" string is
				// replaced by the number, for example 5.
				if( p_prefix )
					m_level.text = EVDENIX.Unity.LanguageManager.GetStringForKey("common.level").Replace("[1]", levelString);
				else
					m_level.text = levelString;
				// Below the maximum level the label keeps whatever color it already had.
				m_level.color = isMaxLevelReached ? m_levelColorCompleted : m_level.color;
			}

			if (m_maxLevelReachedImage != null)
				m_maxLevelReachedImage.gameObject.SetActive(isMaxLevelReached == maxLevel);

			if (m_levelIcon != null)
			{
				m_levelIcon.sprite = isMaxLevelReached ? m_levelIconCompleted : m_levelIcon.sprite;
				// Restores the color saved in Awake, which undoes the Color.clear set when a null
				// unit was shown.
				m_levelIcon.color = _levelIconColor;
			}

			if (m_levelRoot != null)
				m_levelRoot.SetActive(true);
		}
		else
		{
			if (m_level != null)
				m_level.text = string.Empty;

			if (m_levelIcon != null)
				m_levelIcon.color = Color.clear;

			if (m_levelRoot != null)
				m_levelRoot.SetActive(false);
		}
	}
}
