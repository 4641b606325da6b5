/*
 * Decides whether the battle should end and, if so, builds its BattleResult, or returns null while
 * play should go on. It reads the shared Group and Objective lists together with session, map and
 * timer state. A side is out when none of its groups has a mobile unit that can capture
 * objectives. The battle ends when the map's time limit is reached or an objective condition
 * holds.
 */
using System;

public class BattleResultFactory
{
	public static BattleResult CaptureObjective()
	{
		BattleResult result = null;
		
		// Later objective counts are remapped to the local user's side through this flag.
		bool actives = Session.UserCurrent.Team == TeamPlayer.Active;
		bool activeNoMore = Group.m_allGroups.Find((Group g) => g.m_team == TeamPlayer.Active && 
		                                           	g.HasMobileUnit &&
		                                           	g.CanCaptureObjective) == null;
		bool passiveNoMore = Group.m_allGroups.Find((Group g) => g.m_team == TeamPlayer.Passive && 
		                                            g.HasMobileUnit && 
		                                            g.CanCaptureObjective) == null;
		// Whether this counts as a win or a loss depends on which side the session is playing.
		bool activeWin = (Session.State == UserState.PlayingActive && passiveNoMore) || (Session.State == UserState.PlayingPassive && activeNoMore);
		bool activeLose = (Session.State == UserState.PlayingActive && activeNoMore) || (Session.State == UserState.PlayingPassive && passiveNoMore);

		int passiveOwnerNbObjective = Objective.NbObjective(ObjectiveOwner.PlayerPassive);
		int activeOwnerNbObjective = Objective.NbObjective(ObjectiveOwner.PlayerActive);
		
		
		int activesNbObjective = actives? activeOwnerNbObjective : passiveOwnerNbObjective;
		int passivesNbObjective = actives? passiveOwnerNbObjective : activeOwnerNbObjective;

		bool battleTime = TimerSystem.TimeCurrent >= Session.MapCurrent.m_time;
		// The last clause covers both sides being out of capable units at once.
		bool objectiveUncontroled = (activeWin && activesNbObjective == Objective.m_allObjectives.Count) || 
									(activeLose && passivesNbObjective == Objective.m_allObjectives.Count) ||
									(activeLose && activeWin);
		
		if(battleTime || objectiveUncontroled)
		{
			BattleStatus status = BattleStatus.ActiveLose;
			// Ties go to the passive side: 2 objectives against 2 gives ActiveLose.
			if(activeOwnerNbObjective > passiveOwnerNbObjective)
				status = BattleStatus.ActiveWin;
			
			BattleType battleTypeToSend = BattleType.Practice;
			// A replay reuses the battle type it was recorded with.
			if(Session.State == UserState.WatchingReplay && Session.ReplayCurrent != null)
				battleTypeToSend = Session.ReplayCurrent.m_battleType;
			else if(Session.Practice)
				battleTypeToSend = BattleType.Practice;
			else
				battleTypeToSend = Session.BattleCurrent.GetBattleType();
			
			result = new BattleResult(battleTypeToSend,
						  status,
					      actives,
					      activesNbObjective,
					      Objective.m_allObjectives.Count,
					      false);		
		}
		// Null tells the caller the battle continues.
		return result;
	}
}
