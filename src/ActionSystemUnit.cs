/*
 * Static step methods that act on units and groups during a Sequence; every public one takes the
 * Sequence, its CustomStep, its own arguments and an optional NotificationParameter last. They
 * read the sequence agent's Owner, which may be a Unit or a Group, and the shared m_context
 * dictionary. Each one either changes game state (damage, flags, mutagens, squad bonuses, models,
 * animation, spawning) or stores a result (unit lists, positions, ids, a path) in m_context under
 * a caller-given key for later steps to read. The damage methods scale a base amount by a
 * "coef.power" value from a variable bundle and apply it to each Unit in a named group, passing
 * the Vector3 held under SequenceSystem.kSelfPos. Any context key read here, such as kSelfPos,
 * kTargets or a team or position key, must have been filled by an earlier step.
 */
using EVDENIX.Notification;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ActionSystemUnit
{
    /// <summary>
    /// Finds the largest "coef.power" among the current user's hero roster entries and applies
    /// p_damage times that factor to each Unit in p_group. For example, heroes with coefs 1.2 and
    /// 1.55 and p_damage 10 give (int)15.5 = 15 per target. p_damage is passed with its own sign,
    /// while the bundle-based damage methods below negate their values.
    /// </summary>
    public static void ApplyMaxHeroPowerDamage(Sequence p_sequence, CustomStep p_step, string p_group, int p_damage, bool p_ignoreArmor, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // Starting at 1 makes this a floor: with no heroes, no bundle or only coefs at or below 1,
        // the damage stays unscaled.
        float maxPower = 1;

        for (int i = 0; i < Session.UserCurrent.UnitRoster.Stocks.Count; i++)
        {
            UnitStock stock = Session.UserCurrent.UnitRoster.Stocks[i];
            if (stock.UnitData.m_isHero)
            {
                // Passes false where the other bundle lookups in this class pass whether a unit's
                // team differs from the current user's team.
                VariableBundle variableBundle = UnitsBundleManager.GetUnitBundle(stock.UnitData.m_nameKey, false);
                if(variableBundle != null)
                {
                    VariableFloat coefPower = variableBundle.Get("coef.power") as VariableFloat;
                    if(coefPower != null && maxPower < coefPower.Value)
                    {
                        maxPower = coefPower.Value;
                    }
                }
            }
        }

        List<object> elements = p_sequence.GetElements(p_group, null, true);
        for (int i = 0; i < elements.Count; i++)
        {
            Unit unit = elements[i] as Unit;
            if (unit != null && unit.m_life != null)
            {
                // The float product is truncated toward zero by the int cast, so 7 × 1.3 = 9.1
                // gives 9.
                int damage = (int)(p_damage*maxPower);
                // The cast requires kSelfPos to hold a boxed Vector3 in the context.
                unit.m_life.ApplyDamage(damage, p_ignoreArmor, EffectTag.Normal, (Vector3)p_sequence.m_context[SequenceSystem.kSelfPos]);
            }
        }
    }

    /// <summary>
    /// Replaces the target list with the single unit that the sequence's default element (the
    /// element looked up with a null key) is currently targeting. If that element is not a Unit or
    /// has no target, the list is left as it was.
    /// </summary>
    public static void UpdateTarget(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.GetElement(null, null) as Unit;
        if(unit != null && unit.m_targeting != null && unit.m_targeting.UnitTargeted != null)
        {
            // The list is cleared and refilled in place, so every holder of this same list sees
            // the change. kTargets must hold an IList for Clear to work.
            IList targets = p_sequence.m_context[SequenceSystem.kTargets] as IList;
            targets.Clear();
            targets.Add(unit.m_targeting.UnitTargeted);
        }        
    }

    /// <summary>
    /// Flattens every Group found in p_groupName into one list of its Units, group by group, and
    /// stores it under p_newGroupName. Groups of 3 and 2 units give 5 entries. Elements that are
    /// not Groups are skipped. An empty result is still stored and replaces any earlier value. The
    /// list is a List&lt;object&gt;, unlike the List&lt;Unit&gt; stored by the getters further
    /// down.
    /// </summary>
    public static void GetUnitsFromSquads(Sequence p_sequence, CustomStep p_step, string p_groupName, string p_newGroupName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> groupElements = p_sequence.GetElements(p_groupName, p_notificationParameter, true);

        List<object> unitsInGroup = new List<object>();
        for (int i = 0; i < groupElements.Count; i++)
        {
            object obj = groupElements[i];
            Group group = obj as Group;            
            if (group != null)
            {
                for (int j = 0; j < group.m_units.Count; j++)
                {
                    Unit unit = group.m_units[j];
                    unitsInGroup.Add(unit);
                }                
            }
        }

        p_sequence.m_context[p_newGroupName] = unitsInGroup;
    }

    /// <summary>
    /// Shows the hero info popup for the UnitData stored under p_unitKey and does nothing when that
    /// entry is not a UnitData. The popup is instantiated from the prefab, given the data,
    /// optionally initialised, and then handed to PopupSystem.
    /// </summary>
    public static void DisplayUnitInfo(Sequence p_sequence, CustomStep p_step, string p_unitKey, bool p_hideVideo, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        UnitData unitData = p_sequence.m_context[p_unitKey] as UnitData;
        if (unitData != null)
        {
            //Display info
            GameObject go = MonoBehaviour.Instantiate(Prefabs.PopupHeroInfo);

            UnitDataDisplay unitDataDisplay = go.GetComponent<UnitDataDisplay>();
            unitDataDisplay.SetUnitData(unitData, true, p_hideVideo);

            // HeroInfoDisplay is optional on the prefab. When present, its Init runs after
            // SetUnitData has supplied the data.
            var hero = go.GetComponent<HeroInfoDisplay>();

            if(hero != null)
            {
                hero.Init();
            }

            PopupSystem.ShowPopup(go, BlurMode.Normal, false);
        }
    }

    /// <summary>
    /// Updates the target marker on every group in Group.m_allGroups relative to the group stored
    /// under p_group. Empty groups always have their marker turned off. Groups chosen by the self,
    /// ally and foe switches get EnableTarget(p_enable, p_range, colour). Every other group,
    /// including invisible foes, keeps its current marker state.
    /// </summary>
    public static void EnableGroupTarget(Sequence p_sequence, CustomStep p_step, string p_group, bool p_enable, float p_range, float p_minRange, float p_maxRange, bool self, bool ally, bool foe,EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Group group = p_sequence.GetElement(p_group, null) as Group;

        if (group != null)
        {
            for (int i = 0; i < Group.m_allGroups.Count; i++)
            {
                Group g = Group.m_allGroups[i];
                // Centroid-to-centroid distance, measured for every group, empty ones included.
                float distance = Vector3.Distance(g.m_move.Centroid, group.m_move.Centroid);

                if(g.m_units.Count == 0)
                {
                    g.m_selection.EnableTarget(false, 0f, Color.white);
                }
                else if ((g == group && self)  || (g != group && g.m_team == group.m_team && ally) || (g.m_team != group.m_team && foe && !g.HasFlag(UnitFlag.Invisibility)))
                {
                    // Invalid is the default colour. It is replaced below only when the distance
                    // falls in the allowed band.
                    Color color = ColorPalette.Get("TargetInvalid");

                    // The band is (p_minRange, p_maxRange], and a p_maxRange of 0 means no upper
                    // limit. With min 2 and max 10: a distance of 2 is invalid, 10 is valid and 12
                    // is invalid. With max 0, a distance of 12 is valid.
                    if(distance > p_minRange && (p_maxRange == 0 || distance <= p_maxRange))
                    {
                        color = ColorPalette.Get("TargetValid");
                    }

                    g.m_selection.EnableTarget(p_enable, p_range, color);
                }
            }
        }
    }

    /// <summary>
    /// Turns the owner unit's animation on or off through m_animation.m_disableAnimation, which
    /// holds the inverse of p_enable.
    /// </summary>
    public static void AnimationUpdate(Sequence p_sequence, CustomStep p_step, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // The hard cast throws for an owner that is neither null nor a Unit. The exact-type check
        // below then skips subclasses of Unit.
        Unit unit = (Unit)p_sequence.Agent.Owner;
        if (unit != null && unit.GetType() == typeof(Unit))
        {
            unit.m_animation.m_disableAnimation = !p_enable;
        }
    }

    /// <summary>
    /// Damages each Unit in p_group with the owner's own computed attack value. "damage.close" is
    /// used for Physical and "damage.range" for every other DamageType. The value is negated, so a
    /// damage.close of 12 is applied as -12, and a zero value applies nothing.
    /// </summary>
    public static void ApplyDamage(Sequence p_sequence, CustomStep p_step, string p_group, EffectTag p_tag, DamageType p_damageType, bool p_ignoreArmor, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = (Unit)p_sequence.Agent.Owner;
        if (unit != null && unit.GetType() == typeof(Unit))
        {            
            int damage = 0;
            if (p_damageType == DamageType.Physical)
            {
                damage = -UnitData.ComputedVariableInt(unit.m_variableBundle, "damage.close");
            }
            else
            {
                damage = -UnitData.ComputedVariableInt(unit.m_variableBundle, "damage.range");
            }

            if (damage != 0)
            {
                List<object> elements = p_sequence.GetElements(p_group, null, true);
                for (int i = 0; i < elements.Count; i++)
                {
                    Unit target = elements[i] as Unit;
                    if (target != null && target.m_life != null)
                    {
                        target.m_life.ApplyDamage(damage, p_ignoreArmor, p_tag, (Vector3)p_sequence.m_context[SequenceSystem.kSelfPos]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up the bundle for the owner's unit key, with the flag set when the owner's team
    /// differs from the current user's team, and hands it to ApplyDamageFromBundle. Owners that are
    /// not Units do nothing.
    /// </summary>
    public static void ApplyDamageFromOwnerVariableBundle(Sequence p_sequence, CustomStep p_step, string p_group, EffectTag p_tag, string p_variableName, bool p_ignoreArmor, bool p_useCoefPower, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        if (owner != null)
        {
            VariableBundle bundle = UnitsBundleManager.GetUnitBundle(owner.m_unitData.m_nameKey, Session.UserCurrent.Team != owner.m_team);
            ApplyDamageFromBundle(p_sequence, bundle, p_variableName, p_group, p_ignoreArmor, p_useCoefPower, p_tag);
        }
    }

    /// <summary>
    /// Same as the owner-based variant but for an explicit UnitData and team. p_unit is
    /// dereferenced, so it must not be null.
    /// </summary>
    public static void ApplyDamageVariableBundle(Sequence p_sequence, CustomStep p_step, string p_group, EffectTag p_tag, UnitData p_unit, TeamPlayer p_team, string p_variableName, bool p_ignoreArmor, bool p_useCoefPower, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        VariableBundle bundle = UnitsBundleManager.GetUnitBundle(p_unit.m_nameKey, Session.UserCurrent.Team != p_team);
        ApplyDamageFromBundle(p_sequence, bundle, p_variableName, p_group, p_ignoreArmor, p_useCoefPower, p_tag);
    }

    /// <summary>
    /// Shared damage path: reads p_variableName as a VariableInt from the bundle, optionally
    /// multiplies it by the bundle's "coef.power" (1 when absent), negates it and applies it to
    /// each Unit in p_group. A missing bundle, a missing or non-int variable, or a zero result
    /// applies nothing.
    /// </summary>
    private static void ApplyDamageFromBundle(Sequence p_sequence, VariableBundle bundle, string p_variableName, string p_group, bool p_ignoreArmor, bool p_useCoefPower, EffectTag p_tag)
    {
        VariableInt basicDamage = null;
        int damage = 0;

        if (bundle != null)
        {
            basicDamage = bundle.Get(p_variableName) as VariableInt;
        }

        if(basicDamage != null)
        {
            float coefPower = 1f;

            if (p_useCoefPower)
            {
                VariableFloat coefPowerVar = bundle.Get("coef.power") as VariableFloat;

                if(coefPowerVar != null)
                {
                    coefPower = coefPowerVar.Value;
                }
            }

            // The product is truncated before negation. A coef of 1.5 and a value of 7 give 10.5,
            // then 10, then -10.
            damage = -(int)(coefPower * basicDamage.Value);
        }

        if (damage != 0)
        {
            List<object> elements = p_sequence.GetElements(p_group, null, true);
            for (int i = 0; i < elements.Count; i++)
            {
                Unit target = elements[i] as Unit;
                if (target != null && target.m_life != null)
                {
                    target.m_life.ApplyDamage(damage, p_ignoreArmor, p_tag, (Vector3)p_sequence.m_context[SequenceSystem.kSelfPos]);
                }
            }
        }
    }

    /// <summary>
    /// Tells the owner's AI that its current action has ended. The owner is not null-checked, so it
    /// must be a Unit with m_ai set.
    /// </summary>
    public static void AttackEnd(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        unit.m_ai.ActionEnd();
    }

    public static void TriggerUnitAnimation(Sequence p_sequence, CustomStep p_step, UnitAnim p_unitAnim, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (unit != null)
        {
            // The sequence context is passed along with the animation trigger.
            unit.m_animation.TriggerAnim(p_unitAnim, p_sequence.m_context);
        }
    }

    /// <summary>
    /// Plays the state named after p_unitAnim (its enum name) on the Animator of each GameObject
    /// listed under p_groupName. Only a List&lt;GameObject&gt; is accepted. The List&lt;Unit&gt;
    /// and List&lt;object&gt; values that this class's getters store come out null here, and
    /// nothing plays. Null entries and objects without an Animator are skipped.
    /// </summary>
    public static void TriggerGroupAnimation(Sequence p_sequence, CustomStep p_step, string p_groupName, UnitAnim p_unitAnim, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (!string.IsNullOrEmpty(p_groupName) && p_sequence.m_context.ContainsKey(p_groupName))
        {
            List<GameObject> units = p_sequence.m_context[p_groupName] as List<GameObject>;
            if (units != null)
            {
                for (int i = 0; i < units.Count; i++)
                {
                    GameObject go = units[i];
                    if (go != null)
                    {
                        Animator anim = units[i].GetComponent<Animator>();
                        if (anim != null)
                        {
                            anim.Play(p_unitAnim.ToString());
                        }
                    }
                }
            }
        }
    }    

    /// <summary>
    /// Stores a copy of the owner unit's group member list under p_unitKey. Later changes to the
    /// group do not alter the stored list. The owner must be a Unit with a group.
    /// </summary>
    public static void GetSquadUnits(Sequence p_sequence, CustomStep p_step, string p_unitKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;

        List<Unit> units = new List<Unit>();
        units.AddRange(unit.m_group.m_units);
        p_sequence.m_context[p_unitKey] = units;
    }

    public static void GetAllUnits(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // A snapshot of every unit, always stored under the fixed key "all". GetAllTeamUnits
        // writes the same key, so whichever of the two runs last wins.
        List<Unit> units = new List<Unit>(Unit.m_allUnits);
        p_sequence.m_context["all"] = units;
    }

    /// <summary>
    /// Stores under "all" the units on the owner's team, or, with p_sameTeamAsAgent false, the
    /// units on any other team. An owner that is not a Unit stores an empty list.
    /// </summary>
    public static void GetAllTeamUnits(Sequence p_sequence, CustomStep p_step, bool p_sameTeamAsAgent = true, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<Unit> units = new List<Unit>();

        Unit unit = p_sequence.Agent.Owner as Unit;

        if (unit != null)
        {
            List<Unit> listUnit = Unit.m_allUnits.FindAll(delegate (Unit u) { return p_sameTeamAsAgent ? u.m_team == unit.m_team : u.m_team != unit.m_team; });

            units.AddRange(listUnit);
        }

        p_sequence.m_context["all"] = units;
    }

    /// <summary>
    /// Stores under p_groupName the units on the current user's team, or on any other team when
    /// p_sameTeamAsUser is false. Nothing is stored when the name is null or empty.
    /// </summary>
    public static void GetUnits(Sequence p_sequence, CustomStep p_step, bool p_sameTeamAsUser, string p_groupName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (!string.IsNullOrEmpty(p_groupName))
        {
            List<Unit> units = null;

            if(p_sameTeamAsUser)
            {
                units = Unit.m_allUnits.FindAll(delegate (Unit u) { return u.m_team == Session.UserCurrent.Team; });
            }
            else
            {
                units = Unit.m_allUnits.FindAll(delegate (Unit u) { return u.m_team != Session.UserCurrent.Team; });
            }

            p_sequence.m_context[p_groupName] = units;
        }
    }
        
    /// <summary>
    /// Adds or removes p_flag either on a group or on the owner unit. In group mode the group is
    /// resolved in this order: the context entry under p_groupKey when that key is non-empty, then
    /// the owner if it is exactly a Group, then the owner unit's group. A non-empty key whose entry
    /// is not a Group does nothing and does not fall back to the owner. p_applyOnGroupUnits is
    /// passed to the group's AddFlag and RemoveFlag.
    /// </summary>
    public static void UpdateFlag(Sequence p_sequence, CustomStep p_step, UnitFlag p_flag, bool p_enable, bool p_onGroup, string p_groupKey, bool p_applyOnGroupUnits, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_onGroup)
        {
            object obj = p_sequence.Agent.Owner;
            Group group = null;

            if (!string.IsNullOrEmpty(p_groupKey))
            {
                group = p_sequence.m_context[p_groupKey] as Group;
            }
            else if (obj != null && obj.GetType() == typeof(Group))
            {
                group = obj as Group;
            }
            else if(obj != null && obj.GetType() == typeof(Unit))
            {
                Unit unit = obj as Unit;
                group = unit.m_group;
            }

            if(group != null)
            {
                if(p_enable)
                {
                    group.AddFlag(p_flag, p_applyOnGroupUnits);
                }
                else
                {
                    group.RemoveFlag(p_flag, p_applyOnGroupUnits);
                }
            }
        }
        else
        {
            Unit unit = p_sequence.Agent.Owner as Unit;
            if(unit != null)
            {
                if (p_enable)
                {
                    unit.AddFlag(p_flag);
                }
                else
                {
                    unit.RemoveFlag(p_flag);
                }
            }
        }
    }

    public static void GetUnitPos(Sequence p_sequence, CustomStep p_step, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (!string.IsNullOrEmpty(p_saveKey) && unit != null && unit.m_transform != null)
        {
            // Vector3 is a struct, so this stores the position at this moment and does not follow
            // later movement.
            p_sequence.m_context[p_saveKey] = unit.m_transform.position;
        }
    }

    public static void GetUnitContextPos(Sequence p_sequence, CustomStep p_step, string p_unit, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // Same as GetUnitPos, but the unit is taken from the sequence element under p_unit instead
        // of the owner.
        Unit unit = p_sequence.GetElement(p_unit, null) as Unit;
        if (!string.IsNullOrEmpty(p_saveKey) && unit != null && unit.m_transform != null)
        {
            p_sequence.m_context[p_saveKey] = unit.m_transform.position;
        }
    }

    /// <summary>
    /// Stores the position of the first element in kTargets, if that element is a Unit. Other
    /// targets are ignored, and an empty target list stores nothing.
    /// </summary>
    public static void GetTargetPos(Sequence p_sequence, CustomStep p_step, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> elements = new List<object>();
        elements.AddRange(p_sequence.GetElements(SequenceSystem.kTargets, null, true));
        
        if(elements.Count > 0)
        {
            Unit unit = elements[0] as Unit;

            if (!string.IsNullOrEmpty(p_saveKey) && unit != null && unit.m_transform != null)
            {
                p_sequence.m_context[p_saveKey] = unit.m_transform.position;
            }
        }    
    }

    /// <summary>
    /// Stores the centroid of the owner unit's group under p_saveKey. The owner needs a group with
    /// a move component.
    /// </summary>
    public static void GetGroupCentroid(Sequence p_sequence, CustomStep p_step, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (!string.IsNullOrEmpty(p_saveKey) && unit != null && unit.m_group != null && unit.m_group.m_move != null)
        {
            p_sequence.m_context[p_saveKey] = unit.m_group.m_move.Centroid;
        }
    }

    /// <summary>
    /// Adds p_number bonuses of p_type to the owner's squad. A zero or negative count, or a
    /// BonusType not listed below, adds nothing. The owner must be a Unit with a group and a squad.
    /// </summary>
    public static void AddBonus(Sequence p_sequence, CustomStep p_step, BonusType p_type, int p_number, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        switch(p_type)
        {
            case BonusType.Bird:
                for(int i = 0; i < p_number; i ++)
                {
                    // Each bonus is built with the squad's m_bonuses.Count read just before it is
                    // added, and that count is re-read on every pass.
                    SquadBonusBird birdBonus = new SquadBonusBird(owner.m_group.m_squad.m_bonuses.Count);
                    owner.m_group.m_squad.AddBonus(birdBonus);
                }
                break;

            case BonusType.Trap:
                for (int i = 0; i < p_number; i++)
                {
                    SquadBonusTrap trapBonus = new SquadBonusTrap(owner.m_group.m_squad.m_bonuses.Count);
                    owner.m_group.m_squad.AddBonus(trapBonus);
                }
                break;

            case BonusType.Meteor:
                for (int i = 0; i < p_number; i++)
                {
                    SquadBonusMeteor meteorBonus = new SquadBonusMeteor(owner.m_group.m_squad.m_bonuses.Count);
                    owner.m_group.m_squad.AddBonus(meteorBonus);
                }
                break;

            case BonusType.Teleporter:
                for (int i = 0; i < p_number; i++)
                {
                    SquadBonusTeleporter teleporterBonus = new SquadBonusTeleporter(owner.m_group.m_squad.m_bonuses.Count);
                    owner.m_group.m_squad.AddBonus(teleporterBonus);
                }
                break;

            case BonusType.IceTrap:
                for (int i = 0; i < p_number; i++)
                {
                    SquadBonusIceTrap teleporterBonus = new SquadBonusIceTrap(owner.m_group.m_squad.m_bonuses.Count);
                    owner.m_group.m_squad.AddBonus(teleporterBonus);
                }
                break;
        }
    }

    /// <summary>
    /// Calls the squad's RemoveBonus for p_type p_number times. The owner must be a Unit with a
    /// group and a squad.
    /// </summary>
    public static void RemoveBonus(Sequence p_sequence, CustomStep p_step, BonusType p_type, int p_number, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit owner = p_sequence.Agent.Owner as Unit;
        for (int i = 0; i < p_number; i++)
        {
            owner.m_group.m_squad.RemoveBonus(p_type);
        }
    }

    public static void SwitchModel(Sequence p_sequence, CustomStep p_step, UnitData p_unit, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (unit != null)
        {            
            unit.SwitchModel(p_unit);
        }
    }

    public static void SetAnimationSpeed(Sequence p_sequence, CustomStep p_step, float p_speed, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (unit != null && unit.m_animation != null && unit.m_animation.m_animator != null)
        {
            // Animator.speed scales playback: 1 is normal speed and 0 freezes the animation.
            unit.m_animation.m_animator.speed = p_speed;
        }
    }

    public static void SwitchModelRandom(Sequence p_sequence, CustomStep p_step, UnitData p_unit1, UnitData p_unit2, UnitData p_unit3, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (unit != null)
        {
            // The int overload of Random.Range excludes the maximum, so rand is 0 to 3. p_unit1 is
            // picked for 0 and 3 (two chances in four), and p_unit2 and p_unit3 one chance in four
            // each.
            int rand = UnityEngine.Random.Range(0, 4);
            UnitData data = p_unit1;
            if (rand == 1)
                data = p_unit2;
            else if (rand == 2)
                data = p_unit3;

            unit.SwitchModel(data);
        }
    }

    /// <summary>
    /// Returns the hero for the owner. If the owner is a Group, this is the first member whose
    /// m_isHero is set. If the owner is a hero Unit, it is that Unit. Otherwise the result is null.
    /// </summary>
    private static Unit GetSquadHero(Sequence p_sequence)
    {
        object obj = p_sequence.Agent.Owner;

        Unit unit = null;
        Group group = obj as Group;

        if (group != null)
        {
            unit = group.m_units.Find(delegate (Unit u) { bool hero = true;  return u.m_unitData.m_isHero == hero; });
        }
        else
        {
            Unit temp = obj as Unit;
            if (temp != null && temp.m_unitData.m_isHero)
            {
                unit = temp;
            }
        }
        return unit;
    }

    private static Group GetSquad(Sequence p_sequence)
    {
        Group group = p_sequence.Agent.Owner as Group;
        if (group == null)
        {
            Unit unit = p_sequence.Agent.Owner as Unit;
            if (unit != null)
            {
                group = unit.m_group;
            }
        }
        return group;
    }

    /// <summary>
    /// Stores the squad hero's current position under p_positionName. Nothing is stored when no
    /// hero is found.
    /// </summary>
    public static void GetSquadHeroPosition(Sequence p_sequence, CustomStep p_step, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = GetSquadHero(p_sequence);
        if (unit != null && unit.m_transform != null)
        {
            p_sequence.m_context[p_positionName] = unit.m_transform.position;
        }
    }

    public static void GetUnitId(Sequence p_sequence, CustomStep p_step, string p_saveVariable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (unit != null)
        {
            p_sequence.m_context[p_saveVariable] = unit.m_id;
        }
    }

    /// <summary>
    /// Builds a Unit from p_unit, with the team taken from the context (default TeamPlayer.Active)
    /// and a spawn position. A null p_unit returns null.
    /// </summary>
    private static Unit LoadUnit(Sequence p_sequence, UnitData p_unit, string p_teamPlayerKey, string p_positionKey, int p_index, int p_total)
    {
        Unit unit = null;
        if (p_unit != null)
        {
            int val;
            TeamPlayer team = TeamPlayer.Active;
            if (p_sequence.m_context.ContainsKey(p_teamPlayerKey))
            {
                // The team entry may hold a numeric string or a number. A value whose text parses
                // as an int is cast to TeamPlayer; otherwise the entry is unboxed as an int.
                if(int.TryParse(p_sequence.m_context[p_teamPlayerKey].ToString(), out val))
                {
                    team = (TeamPlayer)val;
                }
                else
                {
                    team = (TeamPlayer)(int)p_sequence.m_context[p_teamPlayerKey];
                }
            }


            Vector3 position = Vector3.zero;
            if(p_sequence.m_context.ContainsKey(p_positionKey))
            {
                // Each unit gets the base point plus an offset chosen by its index and the total
                // count. Without the position key, every unit is placed at Vector3.zero with no
                // offset.
                position = (Vector3)p_sequence.m_context[p_positionKey] + GroupMove.OffsetPos(p_index, p_total);
            }

            unit = new Unit(p_unit, position, team, false, false);
        }
        return unit;
    }

    public static void PreloadModel(Sequence p_sequence, CustomStep p_step, GameObject p_gameObject, int p_number, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit.Preload(p_gameObject, p_number);
    }

    /// <summary>
    /// Spawns p_number copies of p_unit into one new Squad and then loads that squad. A null unit
    /// or a count of zero or less does nothing.
    /// </summary>
    public static void SpawnUnit(Sequence p_sequence, CustomStep p_step, UnitData p_unit, string p_teamPlayerKey, string p_positionKey, string p_saveIdKey, int p_number, bool p_setRotation, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_unit != null && p_number > 0)
        {
            Squad squad = new Squad(null);

            // Spawned units inherit the owner's "coef.power" (1 when the owner is not a Unit or
            // has none), so their damage scales like the owner's.
            float coef = 1f;
            Unit owner = p_sequence.Agent.Owner as Unit;

            if (owner != null)
            {
                VariableFloat coefPower = owner.m_variableBundle.Get("coef.power") as VariableFloat;
                if (coefPower != null)
                {
                    coef = coefPower.Value;
                }
            }


            for (int i = 0; i < p_number; i++)
            {
                Unit unit = LoadUnit(p_sequence, p_unit, p_teamPlayerKey, p_positionKey, i, p_number);
                if (unit != null)
                {
                    if(owner != null)
                    {
                        unit.m_idOwner = owner.m_id;
                    }

                    // The inherited coef is set before m_life.Init runs for the unit.
                    unit.m_variableBundle.SetDefaultValue("coef.power", coef);

                    unit.m_life.Init();

                    // Every unit here reads its team from the same context key, so the squad's
                    // team ends up matching each unit's.
                    squad.m_team = unit.m_team;

                    Group.AssignUnit(unit, unit.m_team, squad);
                    if (p_setRotation)
                    {
                        // The rotation looks along the line from the agent to the new unit, so the
                        // unit faces away from the agent.
                        unit.m_transform.rotation = Quaternion.LookRotation(unit.m_transform.position - p_sequence.Agent.m_transform.position);
                    }
                    if (!string.IsNullOrEmpty(p_saveIdKey))
                    {
                        // Overwritten on each pass, so the key ends up holding the id of the last
                        // unit created.
                        p_sequence.m_context[p_saveIdKey] = unit.m_id;
                    }
                }
                else
                {
                    Debug.LogError("[ActionSystemCustomMethod SpawnUnit] Unit could not be created");
                }
            }
            // Load and the SpawnUnitEvent run once after the loop, even if some units failed to be
            // created.
            squad.Load();

            NotificationSystem.Publish(new SpawnUnitEvent(p_unit));
        }
    }

    /// <summary>
    /// Stores the owner squad's order route as a list of points: the unit's current position, the
    /// waypoint when it is enabled, and the destination. This gives 2 or 3 points. A finished order
    /// is skipped unless p_evenIfDone is set.
    /// </summary>
    public static void GetOrderPath(Sequence p_sequence, CustomStep p_step, string p_saveKey, bool p_evenIfDone, EVDENIX.Unity.NotificationParameter p_parameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;
        if (!string.IsNullOrEmpty(p_saveKey) && unit != null && unit.m_group != null && unit.m_group.m_squad != null)
        {
            Order order = unit.m_group.m_squad.m_order;
            if (order != null)
            {
                if (p_evenIfDone || !order.m_done)
                {
                    List<Vector3> path = new List<Vector3>();
                    path.Add(unit.m_transform.position);
                    if (order.m_waypointEnabled)
                    {
                        path.Add(order.m_waypoint);
                    }
                    path.Add(order.m_destination);
                    p_sequence.m_context[p_saveKey] = path;
                }
            }
        }
    }

    /// <summary>
    /// Stores under p_saveUnitsKey every unit on the team named in the context. With p_opponent,
    /// the team is flipped first. A missing team key logs an error and stores nothing.
    /// </summary>
    public static void GetPlayerUnits(Sequence p_sequence, CustomStep p_step, string p_teamKey, bool p_opponent, string p_saveUnitsKey, EVDENIX.Unity.NotificationParameter p_parameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_teamKey))
        {
            // Enum.Parse accepts either the member name or its number as text, and throws on any
            // other value.
            TeamPlayer teamPlayer = (TeamPlayer)(int)Enum.Parse(typeof(TeamPlayer), p_sequence.m_context[p_teamKey].ToString());
            if (p_opponent)
            {
                // The flip maps Active to Passive and every other team to Active.
                if (teamPlayer == TeamPlayer.Active)
                {
                    teamPlayer = TeamPlayer.Passive;
                }
                else
                {
                    teamPlayer = TeamPlayer.Active;
                }
            }
            List<Unit> units = Unit.m_allUnits;
            List<Unit> saveUnits = new List<Unit>();
            for (int i = 0; i < units.Count; i++)
            {
                Unit u = units[i];
                if (u.m_team == teamPlayer)
                {
                    saveUnits.Add(u);
                }
            }
            p_sequence.m_context[p_saveUnitsKey] = saveUnits;
        }
        else
        {
            Debug.LogError("[ActionSystemUnit GetPlayerUnits] Context does not contain team key " + p_teamKey);
        }
    }

    /// <summary>
    /// Adds or removes the mutagen p_mutagenKey on the variable bundles. In group mode it goes on
    /// every member of the owner's group (the owner is either exactly a Group or a Unit's group).
    /// Otherwise it goes on the owner unit only. Unlike UpdateFlag, there is no context-key lookup
    /// for the group.
    /// </summary>
    public static void SetMutagen(Sequence p_sequence, CustomStep p_step, string p_mutagenKey, bool p_enable, bool p_onGroup, EVDENIX.Unity.NotificationParameter p_parameter = null)
    {
        if (p_onGroup)
        {
            object obj = p_sequence.Agent.Owner;
            Group group = null;

            if (obj != null && obj.GetType() == typeof(Group))
            {
                group = obj as Group;
            }
            else if (obj != null && obj.GetType() == typeof(Unit))
            {
                Unit unit = obj as Unit;
                group = unit.m_group;
            }

            if (group != null)
            {
                for (int i = 0; i < group.m_units.Count; i++)
                {
                    Unit unit = group.m_units[i];
                    if (p_enable)
                    {
                        unit.m_variableBundle.AddMutagen(p_mutagenKey);
                    }
                    else
                    {
                        unit.m_variableBundle.RemoveMutagen(p_mutagenKey);
                    }
                }
            }
        }
        else
        {
            Unit unit = p_sequence.Agent.Owner as Unit;
            if (unit != null)
            {
                if (p_enable)
                {
                    unit.m_variableBundle.AddMutagen(p_mutagenKey);
                }
                else
                {
                    unit.m_variableBundle.RemoveMutagen(p_mutagenKey);
                }
            }
        }
    }
}
