/*
 * Holds the condition checks that sequences evaluate. Each public method takes the running
 * Sequence first and returns a bool built from global game state (session, units, groups,
 * objectives, camps, UI systems) or from the sequence's context dictionaries. Numeric checks pass
 * through Evaluate or EvaluateFloat with a Comparator, and the value read from the game is always
 * the left operand. Many checks take a bool such as p_value or p_yes, and the raw result is
 * compared with it, so one method serves both a test and its negation. Some checks also write what
 * they found (a position, a group, an objective id) into a context dictionary, so later steps of
 * the same sequence can read it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EVDENIX;

public static class ActionSystemCondition
{

    static System.Predicate<Unit> s_unitFilter;

#region Utils
    /// <summary>
    /// Applies the comparator with p_valueA on the left. For example, Less with (3, 5) gives 3 &lt;
    /// 5, which is true. Any Comparator value not handled by the switch falls through to false.
    /// </summary>
    static private bool Evaluate(Comparator p_comparator, int p_valueA, int p_valueB)
    {
        switch (p_comparator) 
        {
            case Comparator.LessOrEqual:
                return (p_valueA <= p_valueB);
            case Comparator.Less:
                return (p_valueA < p_valueB);
            case Comparator.GreaterOrEqual:
                return (p_valueA >= p_valueB);
            case Comparator.Greater:
                return (p_valueA > p_valueB);
            case Comparator.Equal:
                return (p_valueA == p_valueB);
            case Comparator.Unequal:
                return (p_valueA != p_valueB);
        }
        return false;
    }

    /// <summary>
    /// Float twin of Evaluate with the same operand order. Equal and Unequal use exact float
    /// comparison with no tolerance. If either value is NaN, every comparison here except Unequal
    /// is false.
    /// </summary>
    static private bool EvaluateFloat(Comparator p_comparator, float p_valueA, float p_valueB)
    {
        switch (p_comparator)
        {
            case Comparator.LessOrEqual:
                return (p_valueA <= p_valueB);
            case Comparator.Less:
                return (p_valueA < p_valueB);
            case Comparator.GreaterOrEqual:
                return (p_valueA >= p_valueB);
            case Comparator.Greater:
                return (p_valueA > p_valueB);
            case Comparator.Equal:
                return (p_valueA == p_valueB);
            case Comparator.Unequal:
                return (p_valueA != p_valueB);
        }
        return false;
    }
#endregion

    #region LATER : DIALOG REVEALER
    /// <summary>
    /// Runs only while a PVE stage is current and either the tutorial is not done or the stage is a
    /// campaign. Both the index key and "campaign" must be present in the sequence context.
    /// Otherwise the result is false.
    /// </summary>
    public static bool CampaignDialogExist(Sequence p_sequence, bool p_after, string p_indexKey)
    {
        if (Session.PVEStageDataCurrent != null && (Session.UserCurrent.TutoState != global::TutorialState.Done || Session.PVEStageDataCurrent.IsCampaign))
        {
            if (p_sequence.m_context.ContainsKey(p_indexKey) && p_sequence.m_context.ContainsKey("campaign"))
            {
                // get key dialog and unit is in there, if it doesn't has unit, we don't display anything
                string keyToFind = "dialog.masterlock";
                // Builds a key prefix with no dot after "masterlock". For example, campaign 2,
                // p_after true and index value 5 give "dialog.masterlock2.after.5". The language
                // manager then returns a full key that starts with that prefix.
                keyToFind += p_sequence.m_context["campaign"].ToString() + ".";
                if (p_after)
                    keyToFind += "after.";
                else
                    keyToFind += "before.";
                keyToFind += p_sequence.m_context[p_indexKey].ToString();
                string key = EVDENIX.Unity.LanguageManager.GetKeyStartingWith(keyToFind);
                if (key != null)
                {
                    // The last dot-separated segment of the found key is read as a unit name. For
                    // example, a key ending in ".archer" is matched against a unit whose name key
                    // is "unit.archer.name". The check is true only when Session.AllUnits holds
                    // such a unit.
                    string[] splitName = key.Split('.');
                    if (splitName.Length > 0)
                    {
                        UnitData ud = Session.AllUnits.Find((UnitData u) =>
                        {
                            return (u.m_nameKey == ("unit." + splitName[splitName.Length-1] +".name"));
                        });
                        return (ud != null);
                    }
                }
            }
        }

        return false;
    }


    #endregion
    #region TOPORETTIFY : UNIT/MUTAGENUTILS
    /// <summary>
    /// Counts every live unit in Unit.m_allUnits that the agent's owner spawned (matched by owner
    /// id) and that uses p_unit's data, then compares that count with p_number. If the agent's
    /// owner is not a Unit, the count stays 0, so for example Equal 0 returns true.
    /// </summary>
    public static bool OwnerSpawnedUnit(Sequence p_sequence, UnitData p_unit, Comparator p_comparator, int p_number)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        int number = 0;
        if(owner != null)
        {
            List<Unit> units = Unit.m_allUnits.FindAll((Unit u) =>
            {
                return (u.m_idOwner == owner.m_id && u.m_unitData == p_unit && !u.HasFlag(UnitFlag.Dead));
            });
            number = units.Count;
        }
        return Evaluate(p_comparator, number, p_number);

    }

    /// <summary>
    /// Looks up the unit bundle for p_unit's name key. The second argument is true when the owner's
    /// team differs from the current user's team. The result is false when the agent's owner is not
    /// a Unit or p_unit is null.
    /// </summary>
    public static bool HasMutagen(Sequence p_sequence, UnitData p_unit, string p_mutagenName)
    {
        bool hasMutagen = false;
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null && p_unit != null)
        {
            VariableBundle b = UnitsBundleManager.GetUnitBundle(p_unit.m_nameKey, (Session.UserCurrent.Team != owner.m_team));
            hasMutagen = b.HasMutagen(p_mutagenName);
        }

        return hasMutagen;
    }

    /// <summary>
    /// Same bundle lookup as HasMutagen, but the team comes from p_team rather than from the
    /// agent's owner, so no owner is needed.
    /// </summary>
    public static bool HasMutagenOnTeam(Sequence p_sequence, UnitData p_unit, string p_mutagenName, TeamPlayer p_team)
    {
        bool hasMutagen = false;
        if ( p_unit != null)
        {
            VariableBundle b = UnitsBundleManager.GetUnitBundle(p_unit.m_nameKey, (Session.UserCurrent.Team != p_team));
            hasMutagen = b.HasMutagen(p_mutagenName);
        }

        return hasMutagen;
    }
    #endregion
    #region TOPORETTIFY : USER/SESSION
    /// <summary>
    /// The context entry may hold a Unit, whose team is compared directly. It may instead hold any
    /// value whose ToString names a TeamPlayer member, which Enum.Parse converts; Enum.Parse throws
    /// when the text matches no member. A missing or empty key leaves isTeam false, so the method
    /// returns true exactly when p_value is false.
    /// </summary>
    public static bool IsTeam(Sequence p_sequence, string p_contextKey, TeamPlayer p_team, bool p_value)
    {
        bool isTeam = false;
        if(!String.IsNullOrEmpty(p_contextKey) && p_sequence.m_context.ContainsKey(p_contextKey))
        {
            Unit owner = p_sequence.m_context[p_contextKey] as Unit;
            if (owner != null)
            {
                isTeam = owner.m_team == p_team;
            }
            else
            {
                TeamPlayer team = (TeamPlayer)Enum.Parse(typeof(TeamPlayer), p_sequence.m_context[p_contextKey].ToString());
                isTeam = team == p_team;
            }
        }

        return isTeam == p_value;
    }

    /// <summary>
    /// An owner that is not a Unit counts as not summoned, so the method then returns true only for
    /// p_value false.
    /// </summary>
    public static bool IsSummon(Sequence p_sequence, bool p_value)
    {
        bool isSummon = false;
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null)
        {
            isSummon = owner.m_unitData.m_summon;
        }

        return isSummon == p_value;

    }

    public static bool PopupDisplayed(Sequence p_sequence)
    {
        return PopupSystem.DisplayingPopup;
    }

    public static bool PopupNamedDisplayed(Sequence p_sequence, string p_name)
    {
        return PopupSystem.PopupDisplayed(p_name);
    }

    /// <summary>
    /// Compares the given team with the current user's team; the sequence is not read.
    /// </summary>
    public static bool UserTeam(Sequence p_sequence, TeamPlayer p_Team)
    {
        return (p_Team == Session.UserCurrent.Team);

    }

    /// <summary>
    /// True while the world map popup holds a battle waiting for confirmation.
    /// </summary>
    public static bool PopupConfirmBattleDisplayed(Sequence p_sequence)
    {
        return (WorldMapPopup.BattleToConfirm != null);
    }

    #endregion
    #region TOPORETTIFY : UNIT ATTACK

    /// <summary>
    /// Uses the element the sequence resolves for a null key. The result is false when that element
    /// is not a Unit or has no targeting component.
    /// </summary>
    public static bool HasTarget(Sequence p_sequence)
    {
        Unit owner = p_sequence.GetElement(null, null) as Unit;
        if(owner != null && owner.m_targeting != null)
        {
            return owner.m_targeting.HasTarget;
        }
        return false;
    }

    // LEVEL

    public static bool LevelLoading(Sequence p_sequence, bool p_loading)
    {
        return Session.LevelLoading == p_loading;
    }
    /// <summary>
    /// Compares the id of the area the resolved unit currently stands in. An element that is not a
    /// Unit gives false.
    /// </summary>
    public static bool IsOnMapArea(Sequence p_sequence, MapAreaID p_mapArea)
    {
        Unit owner = p_sequence.GetElement(null, null) as Unit;
        if(owner != null)
        {
            return owner.m_mapArea.Area.m_ID == p_mapArea;
        }

        return false;
    }

    /// <summary>
    /// Returns true when the existence of an object with the tag matches p_value: found with
    /// p_value true, or not found with p_value false. Unity's tag lookup throws if the tag itself
    /// is not defined in the project.
    /// </summary>
    public static bool GameObjectExist(Sequence p_sequence,string p_tag, bool p_value, string p_savePositionKey)
    {
        bool goExist = true;
        
        GameObject go = GameObject.FindGameObjectWithTag(p_tag);   
        if (go != null)
        {
            // The found object's position is saved under p_savePositionKey before returning, so
            // later steps can read it. No entry is written when nothing is found.
            if(!String.IsNullOrEmpty(p_savePositionKey))
            {
                p_sequence.m_context[p_savePositionKey] = go.transform.position;
            }
            return (p_value == goExist);
        }

        return(!p_value);

    }
    /// <summary>
    /// Uses activeInHierarchy, so an active object under an inactive parent counts as inactive. A
    /// missing agent or transform also gives false.
    /// </summary>
    public static bool GameObjectIsActive(Sequence p_sequence)
    {
        if(p_sequence.Agent!= null && p_sequence.Agent.m_transform != null && p_sequence.Agent.m_transform.gameObject.activeInHierarchy)
        {
            return true;
        }
        return false; 
    }

    public static bool PracticeMode(Sequence p_sequence, bool p_enabled)
    {
        return Session.Practice == p_enabled;

    }

    // TUTORIAL
    public static bool TutorialCompleted(Sequence p_sequence, string p_tutorialName,bool p_completed)
    {
        return Tutorial.TutorialCompleted(p_tutorialName) == p_completed;
    }


    // GROUP && MULTI UNITS
    public static bool GroupEmpty(Sequence p_sequence, string p_groupName)
    {
        if(!String.IsNullOrEmpty(p_groupName) && p_sequence.m_context.ContainsKey(p_groupName))
        {
            List<object> units = p_sequence.GetElements(p_groupName,null, false); 
            return (units == null || !(units.Count > 0));
        }

        return true;

    }

    /// <summary>
    /// A null p_unit or an owner that is not a Unit leaves isType false, so the result is then true
    /// only when p_value is false.
    /// </summary>
    public static bool UnitIsType(Sequence p_sequence, UnitData p_unit,bool p_value)
    {
        bool isType = false;
        if(p_unit != null)
        {
            Unit owner = p_sequence.Agent.Owner as Unit;
            if(owner != null)
            {
                isType = owner.m_unitData == p_unit;
            }
        }
        return isType == p_value;
    }

    /// <summary>
    /// An owner that is not a Unit returns false whatever p_value is. This differs from UnitIsType,
    /// where such an owner can satisfy the negated test.
    /// </summary>
    public static bool UnitIsMoving(Sequence p_sequence, bool p_value)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if(owner != null)
        {
            return owner.m_move.IsMoving == p_value;
        }

        return false;
    }

    /// <summary>
    /// An owner that is not a Unit is treated as a non-hero, so the method returns !p_isHero.
    /// </summary>
    public static bool UnitIsHero(Sequence p_sequence, bool p_isHero)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if(owner != null)
        {
            return owner.m_unitData.m_isHero == p_isHero;
        }

        return (!p_isHero);
    }

    /// <summary>
    /// Needs a strict majority through integer division. With 5 objectives, 5/2 = 2, so 3 are
    /// needed; with 4 objectives a 2-2 tie fails. With no objectives, 0 &gt; 0 is false.
    /// </summary>
    public static bool ControlPointMajority(Sequence p_sequence, ObjectiveOwner p_owner)
    {
        int nbObj = Objective.NbObjective(p_owner);
        if(nbObj > (Objective.m_allObjectives.Count/2))
        {
            return true;
        }

        return false;
    }

    // HEROS ET MONSTRES
    public static bool HeroLevel(Sequence p_sequence, UnitData p_unitData, Comparator p_comparator, int p_level)
    {
        int unitLevel = UnitEvolutionsContainer.GetUnitLevel(p_unitData, SortType.All);
        return Evaluate(p_comparator, unitLevel, p_level);


    }
    /// <summary>
    /// True only while an evolution is upgrading and that evolution belongs to p_unitData.
    /// </summary>
    public static bool HeroLeveling(Sequence p_sequence, UnitData p_unitData)        
    {
        UnitEvolution upgEvo = UnitEvolutionsContainer.GetUpgradingEvolution();

        return (upgEvo != null && upgEvo.UnitData == p_unitData);

    }


    // CAMP 
    public static bool CampLevel(Sequence p_sequence, UnitData p_unit, Comparator p_comparator, int p_level)
    {
        Camp c = Session.UserCurrent.m_camps.Find((Camp camp) =>
        {
            return (camp.Data.m_unit == p_unit);
        });

        if(c != null && c.EvolutionCurrent != null)
        {
            return Evaluate(p_comparator, c.EvolutionCurrent.m_upgrade.m_level, p_level);
        }

        return false;


    }

    /// <summary>
    /// Same camp lookup as CampLevel. A current evolution must exist before InConstruction is read,
    /// so a camp without one reports false.
    /// </summary>
    public static bool CampInConstruction(Sequence p_sequence, UnitData p_unit)
    {
        Camp c = Session.UserCurrent.m_camps.Find((Camp camp) =>
        {
            return (camp.Data.m_unit == p_unit);
        });

        if (c != null && c.EvolutionCurrent != null)
        {
            return c.InConstruction;
        }

        return false;
    }

    // SQUAD 

    public static bool IsAnySquadSelected(Sequence p_sequence)
    {
        if(Squad.Selected != null)
        {
            p_sequence.m_context["GroupSelected"] = Squad.Selected.m_group;
        }
        return (Squad.Selected != null);
    }

    // MISCA

    public static bool UserStatus(Sequence p_sequence, UserState p_status)
    {
        return Session.State == p_status;

    }

    public static bool BattleStatus(Sequence p_sequence, BattleStatus p_status)
    {
        return (BattleSystem.Status == p_status);
    }
    /// <summary>
    /// Conquest PVE, raid PVE and campaign battles count as PVE. With no current battle the result
    /// is false.
    /// </summary>
    public static bool BattleIsPVE(Sequence p_sequence)
    {
        return Session.BattleCurrent != null && (Session.BattleCurrent.GetBattleType() == BattleType.ConquestPVE ||
            Session.BattleCurrent.GetBattleType() == BattleType.RaidPVE || 
            Session.BattleCurrent.GetBattleType() == BattleType.Campaign);
    }

    /// <summary>
    /// An empty group name falls back to SequenceSystem.kSelf. The resolved element is matched by
    /// exact type, so a Group is used directly and a Unit is mapped to its group. A subclass of
    /// either leaves owner null.
    /// </summary>
    public static bool GroupHasFlag(Sequence p_sequence, UnitFlag p_flag, bool p_yes, string p_group)
    {
        bool seekTrue = true;
        Group owner = null;
        if(String.IsNullOrEmpty(p_group))
        {
            p_group = SequenceSystem.kSelf;
        }

        object ownerEl = p_sequence.GetElement(p_group, null);
        if (ownerEl != null && ownerEl.GetType() == typeof(Group))
        {
            owner = ownerEl as Group;
        }
        else if(ownerEl != null && ownerEl.GetType() == typeof(Unit))
        {
            Unit u = ownerEl as Unit;
            owner = u.m_group;

        }

        // Returns p_yes when the flag is set. Otherwise it returns !p_yes, so for example p_yes
        // false with the flag absent gives true.
        if (owner!= null && owner.HasFlag(p_flag))
        {
            return (p_yes == seekTrue);
        }

        return(!p_yes);
    }
    /// <summary>
    /// Unlike GroupHasFlag, an empty group name is passed through unchanged with no fallback to
    /// self, and only a Group element is accepted.
    /// </summary>
    public static bool GroupIsAggro(Sequence p_sequence, string p_group)
    {
        Group owner = p_sequence.GetElement(p_group, null) as Group;
        if (owner != null)
        {
            return owner.IsAggressive;
        }

        return false;
    }


    /// <summary>
    /// Expects p_group to resolve to a Group and p_position to hold a Vector3 in the local context;
    /// neither is checked before use. It scans every other group that still has units and returns
    /// on the first match.
    /// </summary>
    public static bool OtherGroupNear(Sequence p_sequence, string p_group,string p_position, float p_range, float p_minRange, float p_maxRange, bool p_ally, bool p_foe, string p_saveKey)
    {
        Group owner = p_sequence.GetElement(p_group, null) as Group;   
        Vector3 dest = (Vector3)p_sequence.m_context[p_position];

       
        for (int i = 0; i < Group.m_allGroups.Count; i++)
        {
            Group g = Group.m_allGroups[i];
            if (owner != g && g.m_units.Count > 0)
            {
                // Allies are same-team groups. Foes are other-team groups, excluded when the group
                // itself has Invisibility or when all of its units do.
                if ((p_ally && owner.m_team == g.m_team) || 
                    (p_foe && owner.m_team != g.m_team && !g.HasFlag(UnitFlag.Invisibility) && !g.AllUnitsHasFlag(UnitFlag.Invisibility)))
                {

                    float distanceFromDest = Vector3.Distance(dest, g.m_move.Centroid);
                    float distanceFromGroup = Vector3.Distance(owner.m_move.Centroid, g.m_move.Centroid);

                    // A group matches when its centroid is closer than p_range to the destination
                    // and farther than p_minRange from the owner's centroid. For example, with
                    // range 10 and min 2, a group 5 from the destination and 3 from the owner
                    // passes.
                    if(distanceFromDest < p_range && distanceFromGroup > p_minRange)
                    {
                        
                        // A p_maxRange of exactly 0 means no upper bound. Any other value caps the
                        // distance between the two groups inclusively. The matching group is saved
                        // under p_saveKey when one is given.
                        if (p_maxRange == 0.0f || distanceFromGroup <= p_maxRange)
                        {
                            if (!String.IsNullOrEmpty(p_saveKey))
                            {
                                p_sequence.m_context[p_saveKey] = g;
                            }

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Reads a Vector3 position from the local context and asks Objective.Near for an objective
    /// there. When the key is missing or holds another type, the method returns !p_yes.
    /// </summary>
    public static bool ObjectiveNear(Sequence p_sequence,ObjectiveOwner p_owner,string p_position, bool p_yes)
    {
        bool seekTrue = true;
        
        if (p_sequence.m_context.ContainsKey(p_position) && p_sequence.m_context[p_position].GetType() == typeof(Vector3))
        {
            Vector3 objectivePos = (Vector3)p_sequence.m_context[p_position];
            Objective o = Objective.Near(objectivePos);
            // Returns p_yes only when an objective is found and owned by p_owner. Every other case
            // gives !p_yes.
            if (o != null && o.m_owner == p_owner)
            {
                return (p_yes == seekTrue);
            }
        }
        return (!p_yes);

    }


    // TUTORIAL 

    public static bool SquadDestination(Sequence p_sequence, TeamPlayer p_team, int p_index, string p_tag, float p_close)
    {
        GameObject go = GameObject.FindGameObjectWithTag(p_tag);
        Group g = Group.m_allGroups.Find((Group grp) =>
        {
            return (grp.m_team == p_team && grp.m_squad != null && grp.m_squad.m_index == p_index);
        });
        return (go != null && g != null && Vector3.Distance(g.m_move.CurrentDestination, go.transform.position) < p_close);
    }
    /// <summary>
    /// Same lookup as SquadDestination, but measures from the group's current centroid, so it tests
    /// where the squad is rather than where it is heading.
    /// </summary>
    public static bool SquadPosition(Sequence p_sequence, TeamPlayer p_team, int p_index, string p_tag, float p_close)
    {
        GameObject go = GameObject.FindGameObjectWithTag(p_tag);
        Group g = Group.m_allGroups.Find((Group grp) =>
        {
            return (grp.m_team == p_team && grp.m_squad != null && grp.m_squad.m_index == p_index);
        });
        return (go != null && g != null && Vector3.Distance(g.m_move.Centroid, go.transform.position) < p_close);        
    }

    /// <summary>
    /// True only when the matching group's squad is the one currently selected. No match gives
    /// false.
    /// </summary>
    public static bool SquadSelected(Sequence p_sequence, TeamPlayer p_team, int p_index)
    {
        Group g = Group.m_allGroups.Find((Group grp) =>
        {
            return (grp.m_team == p_team && grp.m_squad != null && grp.m_squad.m_index == p_index); 
        });

        if(g != null && g.m_squad != null)
        {
            return (g.m_squad == Squad.Selected);
        }

        return false;

    }

    /// <summary>
    /// Compares whether any order is selected with p_isSelected.
    /// </summary>
    public static bool OrderSelected(Sequence p_sequence, bool p_isSelected)
    {
        return (Order.Selected != null) == p_isSelected;
    }

    /// <summary>
    /// Like SquadDestination, but measures the destination stored on the squad's order. The squad
    /// and its order must both exist.
    /// </summary>
    public static bool OrderDestination(Sequence p_sequence, TeamPlayer p_team, int p_index, string p_tag, float p_close)
    {
        GameObject go = GameObject.FindGameObjectWithTag(p_tag);
        Group g = Group.m_allGroups.Find((Group grp) =>
        {
            return (grp.m_team == p_team && grp.m_squad != null && grp.m_squad.m_index == p_index);
        });

        return (go != null && g != null && g.m_squad != null && g.m_squad.m_order != null && Vector3.Distance(g.m_squad.m_order.m_destination, go.transform.position) < p_close);
    }

    /// <summary>
    /// Requires the squad's order to have a timer whose trigger time equals p_time exactly.
    /// </summary>
    public static bool OrderTime(Sequence p_sequence, TeamPlayer p_team, int p_index, int p_time)
    {
        Group g = Group.m_allGroups.Find((Group grp) =>
        {
            return (grp.m_team == p_team && grp.m_squad != null && grp.m_squad.m_index == p_index);
        });
        return (g != null && g.m_squad != null && g.m_squad.m_order != null && g.m_squad.m_order.m_timer != null && g.m_squad.m_order.m_timer.m_triggerTime == p_time);
    }

    /// <summary>
    /// Each check from here to TutorialState compares one global UI or session state with the
    /// argument and ignores the sequence.
    /// </summary>
    public static bool OrderMenuState(Sequence p_sequence, PopupState p_state)
    {
        return OrderOptionSystem.State == p_state;
    }
    public static bool WorldmapDisplayed(Sequence p_sequence, bool p_isDisplayed)
    {
        return OpenWorldmap.WorldmapDisplayed == p_isDisplayed;
    }

    public static bool EditSquadDisplayed(Sequence p_sequence, bool p_isDisplayed)
    {
        return EditSquadSystem.Displayed == p_isDisplayed;
    }

    public static bool TutorialState(Sequence p_sequence, TutorialState p_state)
    {
        return Session.UserCurrent.TutoState == p_state;
    }

    /// <summary>
    /// Counts units in the plan being edited by p_hero's name key. With no edited plan the count is
    /// 0, so for example Greater 1 is false and Equal 0 is true.
    /// </summary>
    public static bool PlanEditedNbHero(Sequence p_sequence, UnitData p_hero, Comparator p_comparator, int p_number)
    {
        int nb = 0;
        if (Session.PlanEdited != null)
        {
            nb = Session.PlanEdited.NumberOfUnit(p_hero.m_nameKey);
        }

        bool eval = Evaluate(p_comparator, nb, p_number);
        return eval;

    }

    /// <summary>
    /// Returns on the first active-army squad led by p_hero. A null p_troop accepts any troop type;
    /// otherwise the squad's unit type must also match. When no squad qualifies the result is
    /// false.
    /// </summary>
    public static bool ActiveArmyHasSquad(Sequence p_sequence, UnitData p_hero, UnitData p_troop)
    {
        bool hasSquad = false;

        for(int i=0; i < Session.UserCurrent.ActiveArmy.m_squads.Count;i++)
        {
            Squad s = Session.UserCurrent.ActiveArmy.m_squads[i]; 
            if (s.m_hero == p_hero)
            {
                if (p_troop != null)
                {
                    if (s.UnitType == p_troop)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        return hasSquad;
    }

    #endregion
    #region TOPORETTIFY : UNIT
    
    /// <summary>
    /// Starts from the agent's owner as a Group. A present context entry under p_groupKey replaces
    /// it, and if that entry is not a Group the owner becomes null and the method returns !p_yes.
    /// </summary>
    public static bool OneUnitHasFlag(Sequence p_sequence, string p_groupKey, UnitFlag p_flag, bool p_yes)
    {
        Group owner = p_sequence.Agent.Owner as Group;
        if (!String.IsNullOrEmpty(p_groupKey) && p_sequence.m_context.ContainsKey(p_groupKey))
        {
            owner = p_sequence.m_context[p_groupKey] as Group;
        }
        if (owner != null)
        {
            return p_yes == owner.OneUnitHasFlag(p_flag);
        }
        return (!p_yes);
    }

    /// <summary>
    /// Returns p_yes when the owner is a Unit carrying the flag. Otherwise, including when the
    /// owner is not a Unit, it returns !p_yes.
    /// </summary>
    public static bool UnitHasFlag(Sequence p_sequence, UnitFlag p_flag, bool p_yes)
    {
        bool seekTrue = true;
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null && owner.HasFlag(p_flag))
        {
            return (p_yes == seekTrue);
        }

        return (!p_yes);
    }
    #endregion
    #region TOPORETTIFY : RANDOM?
    /// <summary>
    /// UnityEngine.Random.Range with ints excludes the upper bound, so the roll is 0 to 99. The
    /// check passes when the roll is at most p_intParam: 30 gives 31 chances in 100, 99 or more
    /// always passes, and a negative value never does.
    /// </summary>
    public static bool Random(Sequence p_sequence, int p_intParam)
    {
        int random = UnityEngine.Random.Range(0, 100);

        bool result = Evaluate(Comparator.LessOrEqual, random, p_intParam);

        return result;
    }
    #endregion
    #region TOPORETTIFY : slpitscreen/ VERSUS?
    /// <summary>
    /// An owner that is not a Unit reports not aggressive.
    /// </summary>
    public static bool SelfAggressive(Sequence p_sequence)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null)
        {
            return owner.IsAggressive;
        }
        return false;
    } 

    /// <summary>
    /// True when the owner unit is on the current user's team. An owner that is not a Unit gives
    /// false.
    /// </summary>
    public static bool CompareTeamIsAlly(Sequence p_sequence)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null)
        {
            return owner.m_team == Session.UserCurrent.Team;
        }
        return false;
    }
    #endregion
    #region TOPORETTIFY VARIABLES/ CONTEXT
    /// <summary>
    /// p_permanentContext chooses m_contextPermanent instead of m_context, and both keys must exist
    /// there. The values are unboxed as int, which succeeds only for boxed int values; a boxed
    /// float or long throws.
    /// </summary>
    public static bool CompareNumberVariable(Sequence p_sequence, string p_idNumberA, Comparator p_comparator, string p_idNumberB, bool p_permanentContext)      
    {
        Dictionary<string, object> context = p_sequence.m_context;
        if(p_permanentContext)
        {
            context = p_sequence.m_contextPermanent;
        }
        if (context.ContainsKey(p_idNumberA) && context.ContainsKey(p_idNumberB))
        {
            int numberA = (int)context[p_idNumberA];
            int numberB = (int)context[p_idNumberB];
            return Evaluate(p_comparator, numberA, numberB);
        }
        return false;

    }                                                       
    /// <summary>
    /// Same dictionary choice and int unboxing as CompareNumberVariable, but compares against the
    /// constant p_value. A missing key gives false.
    /// </summary>
    public static bool CompareNumber(Sequence p_sequence, string p_idNumber, Comparator p_comparator, int p_value, bool p_permanentContext)
    {
        Dictionary<string,object> context = p_sequence.m_context;
        if(p_permanentContext)
        {
            context = p_sequence.m_contextPermanent;
        }

        if (context.ContainsKey(p_idNumber))
        {
            int numberA = (int)context[p_idNumber];
            
            return Evaluate(p_comparator, numberA, p_value);
        }
        return false;

    }
    /// <summary>
    /// When p_valueKey is set, its entry in the chosen dictionary replaces p_value as the right
    /// operand. That entry is read without an existence check, and both values must be boxed floats
    /// for the unboxing to succeed.
    /// </summary>
    public static bool CompareFloat(Sequence p_sequence, string p_idNumber, Comparator p_comparator, float p_value, string p_valueKey, bool p_permanentContext)
    {
        Dictionary<string, object> context = p_sequence.m_context;
        if (p_permanentContext)
        {
            context = p_sequence.m_contextPermanent;
        }

        float value = p_value;
        if(!String.IsNullOrEmpty(p_valueKey))
        {
            value = (float)context[p_valueKey];
        }

        if (context.ContainsKey(p_idNumber))
        {
            float numberA = (float)context[p_idNumber];
            return EvaluateFloat(p_comparator, numberA, value);
        }
        return false;

    }

    /// <summary>
    /// Both keys are read from the chosen dictionary without existence checks and unboxed as bool.
    /// The result is whether the two values are equal.
    /// </summary>
    public static bool CompareBoolVariable(Sequence p_sequence, string p_idBoolA, string p_idBoolB,bool p_permanentContext)
    {
        if (p_permanentContext)
        {
            bool contextValue = (bool)p_sequence.m_contextPermanent[p_idBoolA];
            bool value = (bool)p_sequence.m_contextPermanent[p_idBoolB];
            return (contextValue == value);
        }

        bool contextValueTemp = (bool)p_sequence.m_context[p_idBoolA];
        bool valueTemp = (bool)p_sequence.m_context[p_idBoolB];
        return (contextValueTemp == valueTemp);

    }
    /// <summary>
    /// A missing key is treated as false, so the method returns !p_value. For example, an absent
    /// key with p_value false gives true.
    /// </summary>
    public static bool CompareBool(Sequence p_sequence, string p_idBool, bool p_value,bool p_permanentContext)
    {
        if (p_permanentContext)
        {
            object contextValue;
            if (p_sequence.m_contextPermanent.TryGetValue(p_idBool, out contextValue))
            {
                bool value = (bool)contextValue;
                return (value == p_value);
            }
            return !p_value;
        }

        object contextValueTemp;
        if (p_sequence.m_context.TryGetValue(p_idBool, out contextValueTemp))
        {
            bool valueTemp = (bool)contextValueTemp;
            return (valueTemp == p_value);
        }

        return !p_value; // false l'exist pas .. sauf que si p_value == true...je sortirai false
    }

    #endregion

    #region TOPORETTIFY : UNIT
    /// <summary>
    /// Uses the element resolved for a null key. An element that is not a Unit gives false.
    /// </summary>
    public static bool UnitTeam(Sequence p_sequence,TeamPlayer p_team)
    {
        Unit owner = p_sequence.GetElement(null,null) as Unit;
        if(owner!= null)
        {
            return owner.m_team == p_team;
        }

        return false;

    }

    /// <summary>
    /// Divides the navmesh path length by the straight-line distance from the group's centroid to
    /// the destination. For example, 15 / 10 gives 1.5, which is then compared with p_ratio. A
    /// direct distance of 0 yields infinity or NaN rather than an exception.
    /// </summary>
    public static bool RatioDistanceNavMeshAndDirect(Sequence p_sequence, Comparator p_comparator, float p_ratio, string p_group, string p_dest) 
    {
        Group owner = p_sequence.GetElement(p_group, null) as Group;
        Vector3 dest = (Vector3)p_sequence.m_context[p_dest];
        float direct = Vector3.Distance(owner.m_move.Centroid, dest);
        float navmesh = EVDENIX.Unity.Utils.NavMeshDistance(owner.m_move.Centroid, dest);


        return EvaluateFloat(p_comparator, (navmesh/direct), p_ratio);
    }
    /// <summary>
    /// Straight-line distance from the group's centroid to the destination stored in the local
    /// context, compared with p_distance. The group and the key are expected to resolve.
    /// </summary>
    public static bool Distance(Sequence p_sequence,string p_group,string p_dest, Comparator p_comparator, float p_distance)
    {
        Group owner = p_sequence.GetElement(p_group, null) as Group;
        Vector3 dest = (Vector3)p_sequence.m_context[p_dest];
        float direct = Vector3.Distance(owner.m_move.Centroid, dest);

        return EvaluateFloat(p_comparator, direct, p_distance);
    }
    /// <summary>
    /// Returns false when the owner is not a Unit or has no transform. Units that are the owner,
    /// are in the owner's group, have no transform or are dead are ignored.
    /// </summary>
    public static bool IsAlone(Sequence p_sequence, bool foe, bool ally, float p_distance)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null && owner.m_transform != null)
        {
            
            for(int i=0; i< Unit.m_allUnits.Count ;i++)
            {
                Unit u = Unit.m_allUnits[i];
                
                if (u != owner && u.m_group != owner.m_group && u.m_transform != null && !u.HasFlag(UnitFlag.Dead) && (Vector3.Distance(owner.m_transform.position, u.m_transform.position) <=p_distance))
                {

                    // Any remaining unit within p_distance (inclusive) ends the check with false
                    // when its team relation is enabled: same team with ally, or other team with
                    // foe. With both flags false the method always returns true for a valid owner.
                    if ((u.m_team == owner.m_team && ally) || (u.m_team != owner.m_team && foe))
                    {
                        return false;
                    }
                }          
            }

            return true;
        }

        return false;

    }

    /// <summary>
    /// Resolves the group the same way GroupHasFlag does, with a fallback to self and Unit-to-group
    /// mapping. It is false when nothing resolves.
    /// </summary>
    public static bool GroupIs(Sequence p_sequence, TeamPlayer p_team, string p_group)
    {
        Group owner = null;

        if (String.IsNullOrEmpty(p_group))
        {
            p_group = SequenceSystem.kSelf;
        }

        object ownerEl = p_sequence.GetElement(p_group, null);
        if(ownerEl!= null)
        {
            if (ownerEl.GetType() == typeof(Group))
            {
                owner = ownerEl as Group;
            }
            else if (ownerEl.GetType() == typeof(Unit))
            {
                Unit u = ownerEl as Unit;
                owner = u.m_group;

            }

            if(owner != null)
            {
                return (owner.m_team == p_team);
            }
        }



        return false;


    }
    public static bool TroopInGroupIs(Sequence p_sequence,string p_group, UnitData p_unit, bool p_value)
    {
        Group owner = null;
        if (String.IsNullOrEmpty(p_group))
        {
            p_group = SequenceSystem.kSelf;
        }
        object ownerEl = p_sequence.GetElement(p_group, null);
        if(ownerEl != null)
        { 
            if (ownerEl.GetType() == typeof(Group))
            {
                owner = ownerEl as Group;
            }
            else if (ownerEl.GetType() == typeof(Unit))
            {
                Unit u = ownerEl as Unit;
                owner = u.m_group;

            }

            if (owner != null)
            {

                // Takes the first unit in the group that is neither a hero nor a summon as the
                // troop type. A group without such a unit returns false whatever p_value is.
                Unit firstUnit = owner.m_units.Find((Unit u) =>
                {
                    return (u.m_unitData.m_isHero == false && u.m_unitData.m_summon == false);
                });

                if (firstUnit != null)
                {

                    return (firstUnit.m_unitData == p_unit) == p_value;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Requires an agent with a transform and a position in the local context; the agent's own
    /// transform is not otherwise used. It is true when any group of p_team has its centroid
    /// strictly within p_range, and this can include the agent's own group.
    /// </summary>
    public static bool IsGroupNear(Sequence p_sequence, TeamPlayer p_team, float p_range, string p_pos)
    {
        SequenceAgent agent = p_sequence.Agent;
        if(agent != null && agent.m_transform != null && !String.IsNullOrEmpty(p_pos) && p_sequence.m_context.ContainsKey(p_pos))
        {
            Vector3 position = (Vector3)p_sequence.m_context[p_pos];
            for(int g=0; g < Group.m_allGroups.Count;g++)
            {
                Group owner = Group.m_allGroups[g];
                if (owner.m_team == p_team)
                {
                    float distance = Vector3.Distance(owner.m_move.Centroid, position);
                    if(distance < p_range)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Takes the first objective, in list order, owned by p_owner and strictly within p_range of
    /// the agent. Its position is saved under p_saveObjectivePos when a key is given.
    /// </summary>
    public static bool IsObjectiveInRange(Sequence p_sequence, ObjectiveOwner p_owner, float p_range, string p_saveObjectivePos)           
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent!= null && agent.m_transform != null)
        {
            for(int i=0; i< Objective.m_allObjectives.Count;i++)
            {
                Objective o = Objective.m_allObjectives[i];
                if(o.m_owner == p_owner)
                {
                    float distance = Vector3.Distance(o.m_transform.position, agent.m_transform.position);
                    if(distance < p_range)
                    {
                        if (!String.IsNullOrEmpty(p_saveObjectivePos))
                        {
                            p_sequence.m_context[p_saveObjectivePos] = o.m_transform.position;
                        }

                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns true whenever Objective.Near finds an objective at the agent's position. Saving the
    /// objective's id is optional and goes to the named shared context, or to the local context
    /// when no name is given.
    /// </summary>
    public static bool IsObjectiveNear(Sequence p_sequence, String p_sharedContext, string p_saveObjective)            // because sharedcontext ... 
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent != null && agent.m_transform != null)
        {
            Objective o = Objective.Near(agent.m_transform.position);
            if(o != null )
            {
                if(!String.IsNullOrEmpty(p_saveObjective))
                {
                    Dictionary<string, object> context = p_sequence.m_context;
                    if(!String.IsNullOrEmpty(p_sharedContext))
                    {
                        context = SharedContext.GetContext(p_sharedContext);
                    }
                    context[p_saveObjective] = o.m_id;
                }

                return true;
            }
        }

        return false;
    }



    #endregion

#region TOPORETTIFY : SEQUENCE + SHARED CONTEXT
    // supperbly unsure of that one... but it would allow me to keep reusing generic condition/hook
    public static bool CheckKeyInContext(Sequence p_sequence, string p_sharedContext, string p_key)
    {
        Dictionary<string, object> context = p_sequence.m_context;

        if (!String.IsNullOrEmpty(p_sharedContext))
        {
            context = SharedContext.GetContext(p_sharedContext);
        }

        bool exist = context.ContainsKey(p_key);
        
        return exist;
    }
    /// <summary>
    /// The local value's ToString is used as the key in the shared context. For example, a local
    /// entry holding 42 is looked up as "42". The method returns p_value when that key is found and
    /// !p_value in every other case.
    /// </summary>
    public static bool IsInSharedContextUsingKeyFromContextValue(Sequence p_sequence, string p_sharedContext, string p_keyLocalContext, bool p_value)
    {
        bool yes = true;

        if(!String.IsNullOrEmpty(p_sharedContext) && p_sequence.m_context.ContainsKey(p_keyLocalContext))
        {
            object key = p_sequence.m_context[p_keyLocalContext];

            Dictionary<string, object> sharedContext = SharedContext.GetContext(p_sharedContext);

            if (sharedContext != null && key != null)
            {

                if (sharedContext.ContainsKey(key.ToString()))
                {
                    return (p_value == yes);
                }
            }

        }

        return !p_value;
    }
    /// <summary>
    /// Both keys and p_compareKey are read without existence checks. p_compareKey, when set,
    /// replaces p_compare with a float from the local context.
    /// </summary>
    public static bool CheckVectorDistance(Sequence p_sequence, string p_key1, string p_key2, Comparator p_comparator, float p_compare, string p_compareKey)
    {

        bool result = false;
        object po1 = p_sequence.m_context[p_key1];
        object po2 = p_sequence.m_context[p_key2]; 

        float compare = p_compare;
        if (!String.IsNullOrEmpty(p_compareKey))
        {
            compare = (float)p_sequence.m_context[p_compareKey];
        }

        // The type of the first value chooses between Vector2 and Vector3 distance, and the second
        // value must be the same type. Any other type leaves the result false.
        if(po1.GetType() == typeof(Vector2))
        {
            Vector2 v1 = (Vector2)po1;
            Vector2 v2 = (Vector2)po2;
            result = EvaluateFloat(p_comparator, Vector2.Distance(v1, v2), compare);
        }
        else if (po1.GetType() == typeof(Vector3))
        {
            Vector3 v1 = (Vector3)po1;
            Vector3 v2 = (Vector3)po2;
            result = EvaluateFloat(p_comparator, Vector3.Distance(v1, v2), compare);
        }

        return result;
    }
#endregion

    /// <summary>
    /// The current timer value is the left operand, so for example Greater with 60 means more than
    /// 60 seconds have passed.
    /// </summary>
    public static bool CheckBattleCurrentTime(Sequence p_sequence, float p_timeInSeconds, Comparator p_comparator)
    {
        return EvaluateFloat(p_comparator, TimerSystem.TimeCurrent, p_timeInSeconds);
    }
}
