/*
 * Fills one defense log row from a Replay and starts that replay when the row is tapped.
 * UpdateWith stores the replay and origin and builds a localization key from the battle type and
 * the outcome. It also toggles the conquest and raid outcome objects and writes the attacker name,
 * net resources, league points, elapsed time and map text. LaunchReplay reads the stored replay
 * and origin, so it does nothing until UpdateWith has run with a non-null replay.
 */
using EVDENIX;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DefenseLogCell: MonoBehaviour {
	
	public Color m_alternateBackgroundColor = Color.grey;
	public List<GameObject>	m_battleConquest;
	public GameObject	m_raidDefeat;
	public GameObject	m_raidWin;
	public GameObject	m_conquestDefeat;
	public GameObject	m_conquestWin;
	public Image		m_backgroundImage;
	public Text			m_activePlayerName;
	public Text			m_replayDate;
	public Text			m_replayMap;
	public MultiResourcesDisplay	m_resourcesDisplay;
	public GameObject   m_leaguePoint;
	public Text			m_leaguePointValue;
	
	private Replay		m_replay;
	public DefenseLogOrigin	m_origin;
	
	/// <summary>
	/// Stripes rows: odd indexes get the alternate color (index 3 turns grey by default), while
	/// even rows keep whatever color the prefab has.
	/// </summary>
	public void UpdateBackground(int p_index) {
		if (p_index % 2 != 0) {
			m_backgroundImage.color = m_alternateBackgroundColor;
		}
	}
	public void UpdateWith(Replay p_replay, int p_index, DefenseLogOrigin p_origin) {
		bool win = true;
		m_origin = p_origin;
		m_replay = p_replay;
		
		if (m_replay != null) {
			// Example: a ConquestPVP replay that the passive user lost gives
			// "defenselog.cell.conquest.defeat"; every battle type other than ConquestPVP takes
			// the ".raid" part.
			string l_keyLog = "defenselog.cell";
			
			if (m_replay.m_battleType == BattleType.ConquestPVP) {
				l_keyLog += ".conquest";
			} else {
				l_keyLog += ".raid";
			}
			
			if (!m_replay.m_userPassiveWin) {
				l_keyLog += ".defeat";
			} else {
				l_keyLog += ".victory"; 
			}

			m_activePlayerName.text = m_replay.m_userActiveName;

			// Conquest-only objects show only for ConquestPVP; the four outcome objects below pair
			// battle type with passive win, so a type that is neither ConquestPVP nor RaidPVP
			// shows none of them.
			if (m_battleConquest != null) {
				for (int i = 0; i < m_battleConquest.Count; i++)
					m_battleConquest [i].SetActive (m_replay.m_battleType == BattleType.ConquestPVP);
			}

			if (m_conquestDefeat != null) {
				m_conquestDefeat.SetActive(m_replay.m_battleType == BattleType.ConquestPVP && !m_replay.m_userPassiveWin);
			}
			
			if (m_conquestWin != null) {
				m_conquestWin.SetActive(m_replay.m_battleType == BattleType.ConquestPVP && m_replay.m_userPassiveWin == win);
			}
			
			if (m_raidDefeat != null) {
				m_raidDefeat.SetActive(m_replay.m_battleType == BattleType.RaidPVP && !m_replay.m_userPassiveWin);
			}
			
			if (m_raidWin != null) {
				m_raidWin.SetActive(m_replay.m_battleType == BattleType.RaidPVP && m_replay.m_userPassiveWin == win);
			}

			// Net resources start from an empty Price, add the unharvested money and subtract the
			// passive user's loot; each part is skipped when null.
			Price l_totalResources = new Price();
			if (m_replay.m_unharvestedMoney != null) {
				l_totalResources.AddPrice(m_replay.m_unharvestedMoney);
			}
			if (m_replay.m_passiveUserLoot != null) {
				l_totalResources.SubPrice(m_replay.m_passiveUserLoot);
			}

			int l_leaguePoint = m_replay.m_leaguePoint;
			// League Point
			if (m_leaguePoint != null) {
				// The league point group is hidden when the replay carries zero points; negative
				// values also turn the text red below.
				m_leaguePoint.SetActive(l_leaguePoint != 0);
			}
			if (m_leaguePointValue != null) {
				m_leaguePointValue.text = l_leaguePoint.ToString();
				if (l_leaguePoint < 0) {
					m_leaguePointValue.color = Color.red;
				}
			} 
			// Age of the replay is the current timestamp minus m_date, e.g. 1000 - 400 = 600,
			// which TimerDisplay formats into the [1] slot.
			int l_time = Utils.Timestamp(true) - m_replay.m_date;
			m_replayDate.text = LanguageManager.GetStringForKey("defenselog.cell.date").Replace("[1]", TimerDisplay.StringForTime(l_time, true));

			// The key built above picks the template; [1] becomes the localized map name and
			// [NUMBER] the replay's Number.
			m_replayMap.text = LanguageManager.GetStringForKey(l_keyLog).Replace("[1]", LanguageManager.GetStringForKey(m_replay.m_map.m_nameKey)).Replace ("[NUMBER]", m_replay.Number);
			
			m_resourcesDisplay.SetPrice(l_totalResources, true, false);
		}
	}
	public void LaunchReplay() {
		if (m_replay != null) {
			
			// Real replays publish WatchReplayEvent and request their details; replays with
			// m_fakeReplay are played locally as a PVE stage instead.
			if (m_replay.m_fakeReplay == null) {
				
				// The analytics screen hit is sent only after the tutorial, with the passive
				// outcome as "W" or "L".
				if(Session.UserCurrent.TutoState == TutorialState.Done){	
					GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
					                                     .SetScreenName("Replay")
						.SetCustomDimension(6, m_replay.m_userPassiveWin ? "W" : "L"));}//replay result map listed

				NotificationSystem.Publish(new WatchReplayEvent(m_replay, m_origin));
				ReplayRequester.RequestReplayDetails(m_replay);
			} else {
				// BattleCurrent is set before loading and before StartPVEPassive; the team loaded
				// is Defense when m_PVEPassive is set, otherwise Attack.
				PVEStage l_battle = new PVEStage(-1, m_replay.m_fakeReplay.m_name, null, null);
				Session.BattleCurrent = l_battle;
				m_replay.m_fakeReplay.Load(m_replay.m_fakeReplay.m_PVEPassive ? TeamPlayer.Defense : TeamPlayer.Attack);
				Session.StartPVEPassive();
			}
		}
	}
}
