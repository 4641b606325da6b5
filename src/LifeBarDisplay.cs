/*
 * Drives a unit's life bar. Init sets the slider range from the maximum life, tints the fill by
 * team and writes a level label for heroes. UpdateDisplay then moves the slider and shows or hides
 * the bar by scaling its Transform, which Awake caches.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LifeBarDisplay : MonoBehaviour
{
	private Unit _unit;

	public Image m_fill;
	public Slider m_slider;
	public Text  m_text;

	private Transform _transform;
	
	private void Awake()
	{
		_transform = gameObject.GetComponent<Transform>();
	}
	
	public void Init(int p_lifeMax, Unit p_unit)
	{
		_unit = p_unit;
		
		m_slider.maxValue = p_lifeMax;
		m_slider.minValue = 0;
		
		UpdateDisplay(p_lifeMax);
		
		if (m_fill != null)
		{
			m_fill.color = ColorPalette.Get(_unit.ColorKeyTeam());
		}

		if (m_text != null)
		{
			string text = String.Empty;

			if (_unit != null && _unit.m_unitData.m_isHero)
			{
				// The level comes from local evolution data for the player's own team or in
				// practice, clamped to at least 1. In PVP an opponent hero's level comes from the
				// opponent army, or from the replay's army when watching a replay. Otherwise the
				// label stays empty.
				if (_unit.m_team == Session.UserCurrent.Team || Session.Practice)
				{
					text = Mathf.Max(1, UnitEvolutionsContainer.GetUnitLevel(_unit.m_unitData, SortType.All)).ToString();
				}
				else if (Session.BattleIsPVP)
				{
					if (Session.OpponentArmyCurrent != null)
					{
						text = Session.OpponentArmyCurrent.LevelForUnit(p_unit.m_unitData).ToString();
					}
					else if (Session.State == UserState.WatchingReplay && Session.ReplayCurrent != null)
					{
						text = Session.ReplayCurrent.m_userActiveArmy.LevelForUnit(p_unit.m_unitData).ToString();
					}
				}
				else
				{
					text = string.Empty;
				}
			}

			m_text.text = text;
		}
	}
	
	public void UpdateDisplay(int p_lifeCurrent)
	{
		m_slider.value = p_lifeCurrent;
		
		if (_transform != null)
		{
			// With a maximum of 100 in battle, a current value of 100 hides the bar, 40 shows it
			// and 0 hides it. While waiting to land, any positive value shows it.
			bool inBattle = 
				(BattleSystem.Status == BattleStatus.InBattle && p_lifeCurrent != m_slider.maxValue) ||
				BattleSystem.Status == BattleStatus.WaitingLanding;
			
			_transform.localScale = p_lifeCurrent > 0 && inBattle ? Vector3.one : Vector3.zero;
		}
	}
}
