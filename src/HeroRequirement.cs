/*
 * Shows a unit icon with a valid or invalid mark against a required level; a null unit gets the
 * invalid mark and the turtle icon.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

public class HeroRequirement : MonoBehaviour {

	public Image	m_image;
	public Text		m_text;
	public Image	m_icon;

	public Sprite	m_valid;
	public Sprite	m_invalid;

	public void SetHero(UnitData p_hero, int p_levelRequire, bool p_iconHead)
	{
		if(p_hero != null)
		{
			int p_heroLevel = p_hero.GetUnitLevel();

			if(p_iconHead == true)
				m_image.sprite = p_hero.m_iconHead;
			else
				m_image.sprite = p_hero.m_icon;
			// A level equal to the requirement counts as valid.
			if(p_heroLevel >= p_levelRequire)
				m_icon.sprite = m_valid;
			else
				m_icon.sprite = m_invalid;
		}
		else
		{
			m_icon.sprite = m_invalid;
			m_image.sprite = Session.Data.m_turtleIcon;
		}
	}
}
