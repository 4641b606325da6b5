/*
 * Shows an outpost mine's currency, icon and hourly production, and opens the outpost editor for
 * that outpost's map.
 */
using UnityEngine;
using EVDENIX.Unity;
using System;
using UnityEngine.UI;

public class ConfirmOpenOutpost : MonoBehaviour {

	Outpost _outpost;

	public Text m_conquestMine;
	public Text m_conquestFreemiumProd;
	public Text m_conquestLeagueProd;
	public GameObject m_conquestFreemium;
	public Image m_conquestFreemiumIcon;
	public GameObject m_conquestLeague;

	/// <summary>
	/// Does nothing until the tutorial is done; SetOutpost must run first, because the map comes
	/// from the stored outpost.
	/// </summary>
	public void Open()
	{
		if(Session.UserCurrent.TutoState == TutorialState.Done)
		{
			GoogleAnalyticsV3.getInstance().LogScreen("Edit Plan");
			Session.LoadUserOutpost(_outpost.Data.m_map);
		}
	}

	public void SetOutpost(Outpost p_outpost)
	{
		_outpost = p_outpost;
		// The production line shows only when the current rate is above zero; the league line is
		// always hidden.
		if (m_conquestFreemium != null)
		{
			m_conquestFreemium.SetActive(p_outpost.Mine.EvolutionCurrent.m_productionRate > 0);
		}
		if (m_conquestLeague != null)
		{
			m_conquestLeague.SetActive(false);				/*** League production removed ***/
		}
		if (m_conquestFreemiumIcon != null)
		{
			m_conquestFreemiumIcon.sprite = Money.Icon(p_outpost.Mine.Data.m_currency);
		}
		m_conquestMine.text				= LanguageManager.GetStringForKey("mine."+_outpost.Mine.Data.m_currency.ToString().ToLower());
		m_conquestFreemiumProd.text 	= LanguageManager.GetStringForKey("production.hour.short").Replace("[1]", p_outpost.Mine.EvolutionCurrent.m_productionRate.ToString());
	}
}
