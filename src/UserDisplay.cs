/*
 * Fills the player header with the nickname, trophies and currency bars. Start subscribes it to
 * NotificationSystem and draws everything. The HandleEvent overloads redraw all of it, only the
 * league part, or a single currency; FreemiumCollectedEvent supplies its own value instead of the
 * bank's.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using EVDENIX.Unity;

public class UserDisplay : MonoBehaviour
{
	private User _userData;

	public Text m_userName;

	public Image m_rankIcon ;
	public Text m_rank ;

	public GameObject m_trophiesContainer ;
	public Text m_trophies;
	public Slider m_trophiesSlider;
	public Text m_freemium;
	public Text m_premium;
	public Slider m_freemiumSlider;
	public Text m_freemium2;
	public Slider m_freemium2Slider;
	public Text m_freemium3;
	public Slider m_freemium3Slider;

	void Start()
	{
		NotificationSystem.Subscribe(this, false);

		UpdateDisplay();
	}

	public void HandleEvent(BankUpdateEvent p_event)
	{
		this.UpdateCurrency(p_event.m_currency);
	}
	
	public void HandleEvent(FreemiumCollectedEvent p_event)
	{
		this.UpdateCurrency(p_event.m_currency,p_event.m_newValue);
	}

	public void HandleEvent(UserUpdateEvent p_event)
	{
		this.UpdateDisplay();
	}

	public void HandleEvent(LeagueUpdateEvent p_event)
	{
		this.UpdateLeagueDisplay();
	}

	public void HandleEvent(StorageUpgradeEvent p_event)
	{
		this.UpdateDisplay();
	}

	/// <summary>
	/// The trophies container shows only while the current popup carries a
	/// LeaguePreviousRankingDisplay whose m_displayed is false; no popup, or any other popup, hides
	/// it.
	/// </summary>
	public void HandleEvent(PopupDisplayedEvent p_event)
	{
		bool displayed = false;
		
		if (PopupSystem.CurrentPopup != null)
		{
			LeaguePreviousRankingDisplay previous = PopupSystem.CurrentPopup.GetComponent<LeaguePreviousRankingDisplay>();
			if (previous != null)
			{
				displayed = ! previous.m_displayed ;
			}
		}

		m_trophiesContainer.SetActive(displayed);
	}

	private void UpdateLeagueDisplay()
	{
		if (m_trophies != null)
			m_trophies.text = Utils.GroupNumberSeparated(Session.UserCurrent.Trophies);
		
		if (m_trophiesSlider != null)
		{
			// Keeps this empty range when there is no league or no next reward. With thresholds
			// 400 and 800 and 550 trophies, the slider spans 400 to 799 at 550.
			m_trophiesSlider.minValue = 0;
			m_trophiesSlider.maxValue = 1 ;
			m_trophiesSlider.value = 0 ;
			
			League cLeague = Session.LeagueCurrent;
			if (cLeague != null)
			{
				LeagueReward nextReward = LeagueContent.Next(cLeague.Data);
				if (nextReward != null)
				{
					m_trophiesSlider.minValue = cLeague.Data.m_threshold;
					m_trophiesSlider.maxValue = nextReward.m_threshold - 1;
					m_trophiesSlider.value = Session.UserCurrent.Trophies;
				}
			}
		}
	}
	/// <summary>
	/// A null p_value means the balance is read from the bank; Premium gets a label only, with no
	/// slider.
	/// </summary>
	private void UpdateCurrency(CurrencyType p_currency, int? p_value = null)
	{
		int val;
		if (!p_value.HasValue)
			val = Session.UserCurrent.Bank.Get(p_currency) ;
		else
			val = p_value.Value;

		switch (p_currency) {
		case CurrencyType.Freemium1 :
			this.UpdateResourceBar(CurrencyType.Freemium1,val,m_freemium,m_freemiumSlider) ;
			break ;
		case CurrencyType.Freemium2 :
			this.UpdateResourceBar(CurrencyType.Freemium2,val,m_freemium2,m_freemium2Slider) ;
			break ;
		case CurrencyType.Freemium3 :
			this.UpdateResourceBar(CurrencyType.Freemium3,val,m_freemium3,m_freemium3Slider) ;
			break ;
		case CurrencyType.Premium :
			this.UpdateResourceBar(CurrencyType.Premium,val,m_premium,null) ;
			break ;
		}
	}

	private void UpdateResourceBar(CurrencyType p_currency, int p_value, Text p_label, Slider p_slider)
	{
		if (p_label != null)
		{
			p_label.text = Utils.GroupNumberSeparated(p_value) ;
		}

		if (p_slider != null)
		{
			// A currency with a bank maximum of 0 or less hides its slider, and the UIManager
			// closure re-evaluates that same condition later with the captured currency.
			int val = Session.UserCurrent.Bank.GetMax(p_currency) ;
			p_slider.maxValue = val ;
			p_slider.value = p_value ;
			p_slider.gameObject.SetActive(val > 0) ;
			
			UIManager uim = p_slider.GetComponent<UIManager>() ;
			if (uim != null)
			{
				uim.m_checkAppearanceMethod = delegate() { return (Session.UserCurrent.Bank.GetMax(p_currency) > 0) ; } ;
			}
		}
	}

	private void UpdateDisplay()
	{
		if (m_userName != null)
		{
			m_userName.text = Session.UserCurrent.NickName;
		}

		UpdateLeagueDisplay() ;

		// Refreshes the four currencies one by one, each reading its balance from the bank.
		UpdateCurrency(CurrencyType.Freemium1);
		UpdateCurrency(CurrencyType.Freemium2);
		UpdateCurrency(CurrencyType.Freemium3);
		UpdateCurrency(CurrencyType.Premium);
	}
}
