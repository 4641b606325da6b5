/*
 * Sends battle analytics to Google Analytics and EMEAnalytics. On the observation phase it
 * snapshots both sides: squad counts, summed current and maximum battle values, a sorted lineup
 * string, and a randomly picked hero and troop per side; a practice battle instead fires a single
 * practice_plan event. On battle end it sums the remaining troop value into percentages, and
 * BattleEnd sends two hits and two events, one from the attacker's view and one from the
 * defender's. A counter saved in gab.dat tags the first 100 battles. Both handlers act only in
 * PlayingActive state, and the end report uses fields filled by the latest observation phase.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MiniJSON;

public class TrackingBattleAnalytics : MonoBehaviour
{
    #region Local data
    /// <summary>
    /// Static, so every instance shares the path set by the latest Awake.
    /// </summary>
    static string _dataPath;
    /// <summary>
    /// Reading this has side effects: below 100 it increments the counter, saves the file and
    /// returns a three-digit label; from 100 on it returns null. Example: a counter of 4 becomes 5
    /// and returns "Battle 005". Read it once per battle.
    /// </summary>
    string FirstBattles
    {
        get
        {
            if (_firstBattles < 100)
            {
                _firstBattles++;
                SaveLocalData();
                return string.Format("Battle {0:000}", _firstBattles);
            }
            return null;
        }
    }
    #endregion
    #region Battle data
    /// <summary>
    /// These fields hold the last observation phase's snapshot until the next one replaces them.
    /// </summary>
    int _nbSquadAttack;
    int _nbSquadDefense;
    int _battleValueAttack;
    int _battleValueDefense;
    /// <summary>
    /// The defense maximum is only accumulated in PVP, so in other battles it stays 0.
    /// </summary>
    int _battleValueAttackMax;
    int _battleValueDefenseMax;

    /// <summary>
    /// Each is overwritten only when that side has a matching unit, and the practice branch never
    /// sets them, so an earlier battle's pick can remain.
    /// </summary>
    UnitData _heroAttack;
    UnitData _heroDefense;
    UnitData _troopAttack;
    UnitData _troopDefense;
    string _rosterAttack;
    string _rosterDefense;
    #endregion
    #region Local methods
    /// <summary>
    /// The path must be set before LoadLocalData, and PathManager.PersistentDataPath has to be
    /// usable during Awake.
    /// </summary>
    void Awake()
    {
        _dataPath = PathManager.PersistentDataPath + "gab.dat";
        LoadLocalData();
        NotificationSystem.Subscribe(this, false);
    }

    /// <summary>
    /// A missing file leaves the counter at 0; int.Parse throws on a malformed value.
    /// </summary>
    void LoadLocalData()
    {
        if (File.Exists(_dataPath))
        {
            string serialization = File.ReadAllText(_dataPath);
            IDictionary data = MiniJSON.Json.Deserialize(serialization) as IDictionary;
            if (data != null)
            {
                if (data.Contains("battle"))
                {
                    _firstBattles = int.Parse(data ["battle"].ToString());
                }
            }
        }
    }

    /// <summary>
    /// Stores the counter as a string under "battle", the key LoadLocalData reads.
    /// </summary>
    void SaveLocalData()
    {
        if (File.Exists(_dataPath))
        {
            File.Delete(_dataPath);
        }
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("battle", _firstBattles.ToString());
        string serialization = Json.Serialize(data);
        File.WriteAllText(_dataPath, serialization);
    }
    #endregion
    #region Events
    public void HandleEvent(BattleObservationPhaseEvent p_event)
    {
        if (Session.State == UserState.PlayingActive)
        {
            // Squads are counted per side by group team, while battle values are summed below by
            // each unit's own team.
            List<Group> attackGroup = Group.m_allGroups.FindAll(delegate(Group g)
            {
                return g.m_team == TeamPlayer.Active; 
            });
            List<Group> defenseGroup = Group.m_allGroups.FindAll(delegate(Group g)
            {
                return g.m_team == TeamPlayer.Passive; 
            });
            _nbSquadAttack = attackGroup.Count;
            _nbSquadDefense = defenseGroup.Count;
            _battleValueAttack = 0;
            _battleValueDefense = 0;
            _battleValueAttackMax = 0;
            _battleValueDefenseMax = 0;
            List<string> rosterDefense = new List<string>();
            List<string> rosterAttack = new List<string>();
            for (int i = 0; i < Group.m_allGroups.Count; i++)
            {
                Group g = Group.m_allGroups[i];

                string hero = null;
                string troop = null;

                // Keeps the last hero and last troop seen in the group; the name key has "unit."
                // and ".name" removed, so "unit.archer.name" becomes "archer". A group lacking
                // either is left out of the lineup.
                for (int j = 0; j < g.m_units.Count; j++)
                {
                    Unit u = g.m_units[j];
                    UnitData data = u.m_unitData;

                    if (u.m_team == TeamPlayer.Active)
                    {
                        _battleValueAttack += GAKey.GAUnitBattleValue(u, false);
                        _battleValueAttackMax += GAKey.GAUnitBattleValue(u, true);
                    }
                    else if (u.m_team == TeamPlayer.Passive)
                    {
                        _battleValueDefense += GAKey.GAUnitBattleValue(u, false);
                        if (Session.BattleIsPVP)
                        {
                            _battleValueDefenseMax += GAKey.GAUnitBattleValue(u, true);
                        }
                    }

                    if (data.m_isHero)
                    {
                        hero = data.m_nameKey.Replace("unit.", string.Empty).Replace(".name", string.Empty);
                    }
                    else
                    {
                        troop = data.m_nameKey.Replace("unit.", string.Empty).Replace(".name", string.Empty);
                    }
                }
                // Lineup entries take the form hero [troop].
                if (hero != null && troop != null)
                {
                    if (g.m_team == TeamPlayer.Active)
                    {
                        rosterAttack.Add(hero + " [" + troop + "]");
                    }
                    else if(g.m_team == TeamPlayer.Passive)
                    {
                        rosterDefense.Add(hero + " [" + troop + "]");
                    }
                }
            }
            // Sorting makes the lineup string the same whatever order the groups are in.
            rosterAttack.Sort();
            rosterDefense.Sort();

            _rosterAttack = string.Empty;
            _rosterDefense = string.Empty;

            // Joined with " + ", for example "a [x] + b [y]"; an empty list gives an empty string.
            for (int i = 0; i < rosterAttack.Count; i++)
            {
                string squad = rosterAttack [i];
                if (string.IsNullOrEmpty(_rosterAttack) == false)
                {
                    _rosterAttack += " + ";
                }
                _rosterAttack += squad;
            }
            for (int i = 0; i < rosterDefense.Count; i++)
            {
                string squad = rosterDefense [i];
                if (string.IsNullOrEmpty(_rosterDefense) == false)
                {
                    _rosterDefense += " + ";
                }
                _rosterDefense += squad;
            }

            // A practice battle reports only the defending army's power and picks no heroes or
            // troops.
            if (Session.Practice)
            {
                string armyPower = GAKey.GAArmyPower(_battleValueDefense, _battleValueDefenseMax);
                
                EventHitBuilder eventHitBuilder = new EventHitBuilder();
                eventHitBuilder.SetEventCategory("Plan");
                eventHitBuilder.SetEventAction("Practice");
                eventHitBuilder.SetCustomDimension(2, GAKey.GAMap);
                eventHitBuilder.SetCustomDimension(14, armyPower);
                GoogleAnalyticsV3.instance.LogEvent(eventHitBuilder);

                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("map", GAKey.GAMap);
                data.Add("army_power", armyPower);
				EMEAnalytics.FireEvent("practice_plan", null, null, data);
            }
            else
            {
                // Random.Range with int bounds excludes the upper one, so the index stays inside
                // the list.
                List<Unit> heroesAttack = Unit.m_allUnits.FindAll(delegate(Unit u)
                {
                    bool b = true;
                    return u.m_team == TeamPlayer.Active && u.m_unitData.m_isHero == b;
                });

                List<Unit> unitsAttack = Unit.m_allUnits.FindAll(delegate(Unit u)
                {
                    return u.m_team == TeamPlayer.Active && u.m_unitData.m_isHero == false;
                });

                List<Unit> heroesDefense = Unit.m_allUnits.FindAll(delegate(Unit u)
                {
                    bool b = true;
                    return u.m_team == TeamPlayer.Passive && u.m_unitData.m_isHero == b;
                });

                List<Unit> unitsDefense = Unit.m_allUnits.FindAll(delegate(Unit u)
                {
                    return u.m_team == TeamPlayer.Passive && u.m_unitData.m_isHero == false;
                });

                if (heroesAttack.Count > 0)
                {
                    _heroAttack = heroesAttack[UnityEngine.Random.Range(0, heroesAttack.Count)].m_unitData;
                }
                if (unitsAttack.Count > 0)
                {
                    _troopAttack = unitsAttack[UnityEngine.Random.Range(0, unitsAttack.Count)].m_unitData;
                }
                if (heroesDefense.Count > 0)
                {
                    _heroDefense = heroesDefense[UnityEngine.Random.Range(0, heroesDefense.Count)].m_unitData;
                }
                if (unitsDefense.Count > 0)
                {
                    _troopDefense = unitsDefense[UnityEngine.Random.Range(0, unitsDefense.Count)].m_unitData;
                }            
            }
        }       
    }

    int _firstBattles;

    /// <summary>
    /// Practice battles are skipped here. nbSquadAlive and nbTroopAlive sum the battle value of
    /// non-hero units still in Group.m_allGroups for the attacker and defender; since the stored
    /// totals include heroes, the ratio is against the full value. Example: 45 of 120 gives 4500 /
    /// 120 = 37 with integer division.
    /// </summary>
    public void HandleEvent(BattleEndEvent p_event)
    {
        if (Session.State == UserState.PlayingActive && Session.Practice == false)
        {
            int nbSquadAlive = 0;
            int nbTroopAlive = 0;
            for (int i = 0; i < Group.m_allGroups.Count; i++)
            {
                Group g = Group.m_allGroups[i];
                for (int j = 0; j < g.m_units.Count; j++)
                {
                    Unit u = g.m_units[j];
                    UnitData data = u.m_unitData;
                    if (data.m_isHero == false)
                    {
                        if (u.m_team == TeamPlayer.Active)
                        {
                            nbSquadAlive += GAKey.GAUnitBattleValue(u, false);
                        }
                        else if (u.m_team == TeamPlayer.Passive)
                        {
                            nbTroopAlive += GAKey.GAUnitBattleValue(u, false);
                        }
                    }                                            
                }
            }

            // -1 marks a side with no initial value, and BattleEnd then leaves out its
            // remaining-percentage metric.
            int percentageAttack = -1;
            int percentageDefense = -1;
            if (_battleValueAttack > 0)
            {
                percentageAttack = (nbSquadAlive * 100) / _battleValueAttack;
            }
            if (_battleValueDefense > 0)
            {
                percentageDefense = (nbTroopAlive * 100) / _battleValueDefense;
            }

            BattleEnd(p_event.m_result, percentageAttack, percentageDefense);
        }
    }

    /// <summary>
    /// Builds the attacker report (eventHitBuilder, killTrackingData) and the defender report
    /// (eventHitBuilderOther, deathTrackingData) with mirrored result, squad count, fairness and
    /// value, then logs both to Google Analytics and fires two battle_end events.
    /// </summary>
    void BattleEnd(BattleResult p_result, int p_percentBattleValueAttack, int p_percenBattleValueDefense)
    {
        // The session battle number is two digits up to 9 and "10+" beyond, so NbBattle 10 gives
        // "10+".
        TrackingAnalytics.NbBattle++;
        string sessNbBattle = string.Format("{0:00}", TrackingAnalytics.NbBattle);
        if (TrackingAnalytics.NbBattle > 9)
        {
            sessNbBattle = "10+";
        }

        bool win = p_result.PlayerWin();
        string battleType = GAKey.GABattleType(p_result.m_battleType);
        string map = GAKey.GAMap;
        string result = (win ? "W" : "L");
        // The defender's result is the opposite of the attacker's.
        string resultOther = (win ? "L" : "W");
        // Null if no attacking hero has been picked in any observation phase so far.
        string hero = _heroAttack != null ? _heroAttack.m_nameKey : null;
        string squads = "Squads " + _nbSquadAttack;
        string squadsOhther = "Squads " + _nbSquadDefense;
        string fairness = GAKey.Fairness(_battleValueAttack, _battleValueDefense);
        string fairnessOther = GAKey.Fairness(_battleValueDefense, _battleValueAttack);

        Dictionary<string, string> killTrackingData = new Dictionary<string, string>();
        Dictionary<string, string> deathTrackingData = new Dictionary<string, string>();

        killTrackingData.Add("battle_id", Session.GameId);
        deathTrackingData.Add("battle_id", Session.GameId);

        killTrackingData.Add("battle_type", battleType);
        deathTrackingData.Add("battle_type", battleType);

        killTrackingData.Add("map", map);
        deathTrackingData.Add("map", map);

        killTrackingData.Add("win_lose", result);
        deathTrackingData.Add("win_lose", resultOther);

        if (hero != null)
        {
            killTrackingData.Add("hero", hero);
        }

        killTrackingData.Add("nb_squads", squads);
        deathTrackingData.Add("nb_squads", squadsOhther);

        killTrackingData.Add("fairness", fairness);
        deathTrackingData.Add("fairness", fairnessOther);

        // Boss, fps, troop, rewards, campaign stage and first-battle label are added to the
        // attacker's side only.
        killTrackingData.Add("boss", GAKey.GABoss);

        killTrackingData.Add("nb_squads_metric", _nbSquadAttack.ToString ());
        deathTrackingData.Add("nb_squads_metric", _nbSquadDefense.ToString ());

        killTrackingData.Add("duration", ((int)TimerSystem.TimeCurrent).ToString());
        deathTrackingData.Add("duration", ((int)TimerSystem.TimeCurrent).ToString());

        killTrackingData.Add("duration_pct", TimerSystem.TimeCurrentPercent.ToString());
        deathTrackingData.Add("duration_pct", TimerSystem.TimeCurrentPercent.ToString());

        killTrackingData.Add("lead_val", _battleValueAttack.ToString());
        deathTrackingData.Add("lead_val", _battleValueDefense.ToString());

        killTrackingData.Add("lineup", _rosterAttack);
        deathTrackingData.Add("lineup", _rosterDefense);

        EventHitBuilder eventHitBuilder = new EventHitBuilder();
        eventHitBuilder.SetEventAction("Result");
        eventHitBuilder.SetCustomDimension(2, map);
        eventHitBuilder.SetCustomDimension(1, battleType);
        eventHitBuilder.SetCustomDimension(6, result);
        eventHitBuilder.SetCustomMetric(3, ((int)TimerSystem.TimeCurrent).ToString());
        eventHitBuilder.SetCustomMetric(4, TimerSystem.TimeCurrentPercent.ToString());
        eventHitBuilder.SetCustomMetric(5, _nbSquadAttack.ToString());
        eventHitBuilder.SetCustomMetric(6, _battleValueAttack.ToString());
        eventHitBuilder.SetEventValue(win ? (long)1 : 0);
        eventHitBuilder.SetCustomDimension(7, squads);
        eventHitBuilder.SetCustomDimension(8, fairness);
        if (hero != null)
        {
            eventHitBuilder.SetCustomDimension(4, hero);
        }
        eventHitBuilder.SetCustomDimension(18, _rosterAttack);
        eventHitBuilder.SetCustomDimension(11, GAKey.GABoss);
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            eventHitBuilder.SetEventCategory("Battle");
        }
        else
        {
            eventHitBuilder.SetEventCategory("Tuto");
        }

        eventHitBuilder.SetCustomDimension(16, sessNbBattle);
        killTrackingData.Add("sess_nb_battles", sessNbBattle);

        if (FPSCounter.IsFPSValid)
        {
            eventHitBuilder.SetCustomMetric(9, FPSCounter.FPS.ToString("0.00"));
            killTrackingData.Add("fps", FPSCounter.FPS.ToString("0.00"));
        }

        if (_troopAttack != null)
        {
            eventHitBuilder.SetCustomDimension(5, _troopAttack.m_nameKey);
            killTrackingData.Add("troop", _troopAttack.m_nameKey);
        }

        // Written as one chain because each setter returns the builder.
        EventHitBuilder eventHitBuilderOther = new EventHitBuilder()
            .SetEventCategory("Battle")
            .SetEventAction("Result")
            .SetCustomDimension(2, GAKey.GAMap)
            .SetCustomDimension(1, battleType)
            .SetCustomDimension(6, resultOther)
            .SetCustomMetric(3, ((int)TimerSystem.TimeCurrent).ToString())
            .SetCustomMetric(4, TimerSystem.TimeCurrentPercent.ToString())
            .SetCustomMetric(5, _nbSquadDefense.ToString())
            .SetCustomMetric(6, _battleValueDefense.ToString())
            .SetEventValue(win ? 0 : (long)1)
            .SetCustomDimension(18, _rosterDefense)
            .SetCustomDimension(7, squadsOhther)
            .SetCustomDimension(8, fairnessOther);

        // Defender hero and troop are reported only in PVP.
        if (Session.BattleIsPVP)
        {
            if (_heroDefense != null)
            {
                eventHitBuilderOther.SetCustomDimension(4, _heroDefense.m_nameKey);
                deathTrackingData.Add("hero", _heroDefense.m_nameKey);
            }
            if (_troopDefense != null)
            {
                eventHitBuilderOther.SetCustomDimension(5, _troopDefense.m_nameKey);
                deathTrackingData.Add("troop", _troopDefense.m_nameKey);
            }
        }

        string armyPower = GAKey.GAArmyPower(_battleValueAttack, _battleValueAttackMax);
        string armyPowerOther = GAKey.GAArmyPower(_battleValueDefense, _battleValueDefenseMax);
        // Army power is left out on whichever side GAArmyPower returns null.
        if (armyPower != null)
        {
            eventHitBuilder.SetCustomDimension(14, armyPower);
            killTrackingData.Add("army_power", armyPower);
        }
        if (armyPowerOther != null)
        {
            eventHitBuilderOther.SetCustomDimension(14, armyPowerOther);
            deathTrackingData.Add("army_power", armyPowerOther);
        }

        if (p_percentBattleValueAttack >= 0)
        {
            eventHitBuilder.SetCustomMetric(7, p_percentBattleValueAttack.ToString());
            killTrackingData.Add("rem_troop_pct", p_percentBattleValueAttack.ToString());
        }
        if (p_percenBattleValueDefense >= 0)
        {
            eventHitBuilderOther.SetCustomMetric(7, p_percenBattleValueDefense.ToString());
            deathTrackingData.Add("rem_troop_pct", p_percenBattleValueDefense.ToString());
        }
            
        string attack = "Attack";
        string defense = "Defense";

        // A flee relabels both reports as quits.
        if (p_result.m_flee)
        {
            attack = "Attack Quit";
            defense = "Defense Quit";
        }            
        eventHitBuilder.SetEventLabel(attack);
        eventHitBuilderOther.SetEventLabel(defense);

        // Reward price details go onto the attacker hit and data through
        // TrackingAnalytics.AddPrice.
        if (p_result.m_rewardPrice != null)
        {
            TrackingAnalytics.AddPrice(eventHitBuilder, null, killTrackingData, p_result.m_rewardPrice);
        }
        if (p_result.m_rewardLeaguePoint > 0)
        {
            eventHitBuilder.SetCustomMetric(8, p_result.m_rewardLeaguePoint.ToString());
            killTrackingData.Add("war_points", p_result.m_rewardLeaguePoint.ToString());
        }

        // The campaign stage is reported only when a campaign stage is won.
        if (Session.PVEStageDataCurrent != null && Session.PVEStageDataCurrent.IsCampaign && win)
        {
            eventHitBuilder.SetCustomDimension(3, GAKey.GACampaignStage);
            killTrackingData.Add("cpgn_stage", GAKey.GACampaignStage);
        }

        // This is where the first-battle counter advances, once per non-practice battle end.
        CheckFirstBattle(eventHitBuilder, killTrackingData);

        // The final category for both hits is Battle once the tutorial is done, otherwise Tuto; it
        // replaces the category set earlier on either builder.
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            eventHitBuilder.SetEventCategory("Battle");
            eventHitBuilderOther.SetEventCategory("Battle");
        }
        else
        {
            eventHitBuilder.SetEventCategory("Tuto");
            eventHitBuilderOther.SetEventCategory("Tuto");
        }

        GoogleAnalyticsV3.instance.LogEvent(eventHitBuilder);
        GoogleAnalyticsV3.instance.LogEvent(eventHitBuilderOther);

		// The second argument is the side's win flag and the third its label, Attack or Defense,
		// with Quit added after a flee.
		EMEAnalytics.FireEvent("battle_end", (win ? "1" : "0"), attack, killTrackingData);
        EMEAnalytics.FireEvent("battle_end", (win ? "0" : "1"), defense, deathTrackingData);
    }

    /// <summary>
    /// Reads FirstBattles exactly once, so the counter moves by one, and writes the label into
    /// whichever of the two targets is non-null.
    /// </summary>
    void CheckFirstBattle(EventHitBuilder p_hit, Dictionary<string, string> p_data)
    {
        string firstBattles = FirstBattles;
        if (firstBattles != null)
        {
            if (p_hit != null)
            {
                p_hit.SetCustomDimension(9, firstBattles);    
            }
            if (p_data != null)
            {
                p_data.Add("first_battles", firstBattles);   
            }
        }
    }
    #endregion
}
