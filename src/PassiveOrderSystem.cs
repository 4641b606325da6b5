/*
 * Triggers the timed squad orders of computer-controlled armies: the user's army only in passive
 * play, and the opponent's army in passive play, active play and replays. Each squad whose order
 * says it should trigger executes it. In passive play, the friendly squad with index 1 also has
 * its hero announce the order time.
 */
using UnityEngine;
using EVDENIX.Unity;

public class PassiveOrderSystem {
    public static void LaunchMoveOrders() {
        if(Session.State == UserState.PlayingPassive) {
            LaunchOrders(Session.UserArmy);
        }

        if(Session.State == UserState.PlayingPassive || Session.State == UserState.PlayingActive || Session.State == UserState.WatchingReplay) {
            LaunchOrders(Session.OpponentArmyCurrent);
        }
    }

    public static void LaunchOrders(Army p_army) {
        if(p_army != null && p_army.m_squads != null) {
            for(int i = 0; i < p_army.m_squads.Count; i++) {
                Squad s = p_army.m_squads[i];
                if(s.m_order != null && s.m_order.ShouldTrigger()) {
                    s.ExecuteOrder();

                    if(s.m_team == TeamPlayer.TeamFriend && Session.State == UserState.PlayingPassive && s.m_index == 1) {
                        // The time uses the short form of FormatTime, so a trigger time of 90 s
                        // reads "1m30s".
                        string str = LanguageManager.GetStringForKey("hero.talk.order").Replace("@[ORDER.TIME]",
                                                                  TimerSystem.FormatTime(s.m_order.m_timer.m_triggerTime, false));

                        Tutorial.DisplayHeroTalk(s.m_hero, str);
                    }
                }
            }
        }
    }
}
