/*
 * Static step handlers that a sequence system calls by name, each taking the running Sequence, its
 * CustomStep, step-specific arguments and an optional notification parameter. Steps pass data to
 * each other through p_sequence.m_context, a string-keyed dictionary. Some handlers write
 * positions, distances, lists, teams or spawned objects under a caller-chosen key, and later
 * handlers read them back by key and cast them. A reader must therefore run after its writer.
 * Handlers that index the key directly throw if it is missing, while those that check first do
 * nothing. The remaining handlers forward to global systems (battle, deployment, active order,
 * analytics, save, commands) or act on Unity objects, and the delay steps run a coroutine that
 * later raises an event back into the same sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EVDENIX;

/// <summary>
/// Every public handler starts with the same (Sequence, CustomStep) pair and ends with an optional
/// NotificationParameter, so the sequence system can call them with one shared signature shape.
/// </summary>
public static class ActionSystemCustomMethod
{
    /// <summary>
    /// Builds one event hit from the category and action and sends it through the shared analytics
    /// instance; the sequence, step and notification arguments are not read.
    /// </summary>
    public static void AnalyticsEvent(Sequence p_sequence, CustomStep p_step, string p_category, string p_action, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        EventHitBuilder parameter = new EventHitBuilder().SetEventCategory(p_category).SetEventAction(p_action);
        GoogleAnalyticsV3.instance.LogEvent(parameter);
    }

    /// <summary>
    /// Each of the two screen names is handled on its own: an empty one is skipped, so a step can
    /// report only to Google Analytics, only to EME, or to both.
    /// </summary>
    public static void AnalyticsScreen(Sequence p_sequence, CustomStep p_step, string p_screen, string p_screenEME, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // The debug log prints both names before any filtering, so empty names also appear in it.
        if(TrackingAnalytics.Debug)
        {
            LogDisplay.Log("ScreenName: " + p_screen +
            "\nEME Event: "  + p_screenEME);
        }
        if (string.IsNullOrEmpty(p_screen) == false)
        {
            GoogleAnalyticsV3.instance.LogScreen(p_screen);
        }
        if (string.IsNullOrEmpty(p_screenEME) == false)
        {
            EMEAnalytics.FireEvent(p_screenEME);
        }
    }

    /// <summary>
    /// Overwrites any earlier value under the key with the current active order position.
    /// </summary>
    public static void SaveActiveOrderPosition(Sequence p_sequence, CustomStep p_step, string p_variableName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        p_sequence.m_context[p_variableName] = ActiveOrderSystem.ActiveOrderPosition;
    }

    /// <summary>
    /// Expects every element resolved from p_group to be a Group with a selection, because the
    /// as-cast result is used directly; each group gets the same charge value and duration.
    /// </summary>
    public static void EnableGroupTargetCharge(Sequence p_sequence, CustomStep p_step, string p_group, float p_value, float p_duration, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> list = p_sequence.GetElements(p_group, p_notificationParameter);
        for (int i = 0; i < list.Count; i++)
        {
            Group gp = list[i] as Group;
            gp.m_selection.TriggerTargetRangeCharge(p_value, p_duration);
        }
    }



    public static void Landing(Sequence p_sequence, CustomStep p_step, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        BattleSystem.Landing(p_delay);
    }

    public static void PreLanding(Sequence p_sequence, CustomStep p_step, LandingType p_landingType, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        DeploymentSystem.PreLanding(p_landingType);
    }

    /// <summary>
    /// Plays the Retreating landing on the TurtleAnimation component found on the agent's own
    /// transform, so that component has to sit on that object rather than on a child.
    /// </summary>
    public static void PostLanding(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        p_sequence.Agent.m_transform.GetComponent<TurtleAnimation>().Land(LandingType.Retreating);
    }

    public static void SwitchTurtleToBeach(Sequence p_sequence, CustomStep p_step, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        DeploymentSystem.SwitchTurtleToBeach(p_enable);
    }

    public static void ForceSave(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        AutoSaveSystem.ForceSave();
    }

    public static void ChangeChargeMax(Sequence p_sequence, CustomStep p_step, string p_variable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
    }

    /// <summary>
    /// Measures the full 3D distance from the group's centroid to a Vector3 already stored under
    /// p_dest, for example by GetAgentPos; with centroid (0,0,0) and destination (3,0,4) it stores
    /// 5. The result is a boxed float, which is the type ChangeActiveOrder expects when it reads
    /// p_chargeMaxKey.
    /// </summary>
    public static void SaveDistance(Sequence p_sequence, CustomStep p_step, string p_group, string p_dest, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Group g = p_sequence.GetElement(p_group) as Group;
        Vector3 pos = (Vector3)p_sequence.m_context[p_dest];
        float distance = Vector3.Distance(g.m_move.Centroid, pos);
        p_sequence.m_context[p_saveKey] = distance;
    }

    /// <summary>
    /// A non-empty key overrides the literal p_chargeMax; the stored value is unboxed as float, so
    /// it must have been saved as a float (a boxed int or double would throw InvalidCastException).
    /// </summary>
    public static void ChangeActiveOrder(Sequence p_sequence, CustomStep p_step, ActiveOrderType p_type, float p_chargeMax, string p_chargeMaxKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (string.IsNullOrEmpty(p_chargeMaxKey) == false)
        {
            p_chargeMax = (float)p_sequence.m_context[p_chargeMaxKey];
        }

        ActiveOrderSystem.ChangeActiveOrder(p_type, p_chargeMax);
    }

    public static void GetAgentPos(Sequence p_sequence, CustomStep p_step, string p_savePos, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        // Stores the world position of the agent's transform as a Vector3, for later use by steps
        // such as SaveDistance or TeleportGroup.
        p_sequence.m_context[p_savePos] = p_sequence.Agent.m_transform.position;
    }

    /// <summary>
    /// Works only when the sequence's default element is a Unit; otherwise nothing is written. It
    /// scans every group whose team differs from the unit's and keeps the centroid with the
    /// smallest 3D distance; because the test is strict, on a tie the group found first in list
    /// order wins.
    /// </summary>
    public static void GetNearestFoeGroupPos(Sequence p_sequence, CustomStep p_step, string p_savePos, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit u = p_sequence.GetElement() as Unit;
        if (u != null)
        {
            var list = Group.m_allGroups.FindAll(g => g.m_team != u.m_team);
            float minDist = float.MaxValue;
            // Starting from the unit's own position means that, when no enemy group exists, the
            // unit's position is what gets saved.
            Vector3 pos = u.m_transform.position;
            for (int i = 0; i < list.Count; i++)
            {
                Group group = list[i];
                float dist = Vector3.Distance(u.m_transform.position, group.m_move.Centroid);
                if (dist < minDist)
                {
                    minDist = dist;
                    pos = group.m_move.Centroid;
                }
            }
            p_sequence.m_context[p_savePos] = pos;
        }
    }

    /// <summary>
    /// The context value, when its key is given and present, replaces p_value and must be a boxed
    /// float.
    /// </summary>
    public static void ColorActiveOrder(Sequence p_sequence, CustomStep p_step, Color p_litColor, Color p_unlitColor, Color p_shadowColor, float p_value, string p_valueKey, bool p_onlyAlpha, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        float value = p_value;
        if (string.IsNullOrEmpty(p_valueKey) == false && p_sequence.m_context.ContainsKey(p_valueKey))
        {
            value = (float)p_sequence.m_context[p_valueKey];
        }

        // Alphas are saved first because multiplying a Color by a float scales alpha as well;
        // writing them back below keeps the original alpha in full mode.
        float litAlpha = p_litColor.a;
        float unlitAlpha = p_unlitColor.a;
        float shadowAlpha = p_shadowColor.a;

        // Full mode scales RGB only, while alpha-only mode leaves RGB alone and scales alpha. With
        // lit (1,0.5,0,0.8) and value 0.5, full mode gives (0.5,0.25,0,0.8) and alpha-only gives
        // (1,0.5,0,0.4).
        if (p_onlyAlpha == false)
        {
            p_litColor *= value;
            p_unlitColor *= value;
            p_shadowColor *= value;
        }
        else
        {
            litAlpha *= value;
            unlitAlpha *= value;
            shadowAlpha *= value;
        }

        p_litColor.a = litAlpha;
        p_unlitColor.a = unlitAlpha;
        p_shadowColor.a = shadowAlpha;

        ActiveOrderSystem.ColorActiveOrderDisplay(p_litColor, p_unlitColor, p_shadowColor);
    }

    public static void DisplayBattleUI(Sequence p_sequence, CustomStep p_step, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        BattleSystem.DisplayUI(p_enable);
    }

    public static void DisplayBattleTimer(Sequence p_sequence, CustomStep p_step, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        BattleSystem.DisplayTimer(p_enable);
    }



    /// <summary>
    /// Resolves both names either as a GameObject or through the object's sequence agent, then
    /// turns the object's transform so its forward axis points at the given FX slot on the target.
    /// Both names must resolve to non-null objects, since GetType is called on each.
    /// </summary>
    public static void LookAtObject(Sequence p_sequence, CustomStep p_step, string p_object, string p_target, FxSlotName p_slotName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        object obj = p_sequence.GetElement(p_object);
        Transform tObject = null;
        if (obj.GetType() == typeof(GameObject))
        {
            // The typed comparison uses Unity's null check, so a GameObject that has been
            // destroyed is treated as missing and nothing rotates.
            if ((GameObject)obj != null)
            {
                tObject = ((GameObject)obj).transform;
            }
        }
        else
        {
            SequenceAgent agentObject = SequenceSystem.Agent(obj);
            if (agentObject != null && agentObject.m_transform != null)
            {
                tObject = agentObject.m_transform;
            }
        }

        if (tObject != null)
        {
            // Target resolution has no agent null check, unlike the object branch above, so the
            // target must be a GameObject or something with a bound agent.
            object objTarget = p_sequence.GetElement(p_target);

            Transform tTarget = null;
            if (objTarget.GetType() == typeof(GameObject))
            {
                tTarget = ((GameObject)objTarget).transform;
            }
            else
            {
                SequenceAgent agentTarget = SequenceSystem.Agent(objTarget);
                tTarget = agentTarget.m_transform;
            }

            if (tTarget != null && tTarget.gameObject != null)
            {
                // If the target has no slot with that name, the object is left as it is.
                Transform tTargetSlot = FxSlot.FindSlot(tTarget.gameObject, p_slotName);

                if (tTargetSlot != null)
                {
                    tObject.LookAt(tTargetSlot.position);
                }
            }
        }
    }

    /// <summary>
    /// Picks a world position according to p_targetChoice and writes it as a Vector4 with w = 1
    /// into the named shader property. It writes to the material of the owner unit's first child
    /// SkinnedMeshRenderer; reading .material gives that renderer its own material instance, so
    /// other renderers that share the asset are not affected.
    /// </summary>
    public static void SetEffectOrigin(Sequence p_sequence, CustomStep p_step, string propertyName, TargetChoice p_targetChoice, string p_sharedContext, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Unit unit = p_sequence.Agent.Owner as Unit;

        if (unit != null && unit.m_transform != null)
        {
            SkinnedMeshRenderer renderer = unit.m_transform.GetComponentInChildren<SkinnedMeshRenderer>();

            if (renderer != null)
            {
                Vector3 position = Vector3.zero;
                Group group = unit.m_group;

                // A unit without a group cannot use the group-based choices, so they fall back to
                // the unit's own head slot.
                if (group == null && (p_targetChoice == TargetChoice.MyHero || p_targetChoice == TargetChoice.MyGroup))
                {
                    p_targetChoice = TargetChoice.Me;
                }

                if (p_targetChoice == TargetChoice.Me)
                {
                    position = FxSlot.FindSlot(unit.m_transform.gameObject, FxSlotName.Head).position;
                }
                else if (p_targetChoice == TargetChoice.MyHero)
                {
                    // Requires the group to contain a hero unit with a Head slot, because the Find
                    // and FindSlot results are used without checks.
                    position = FxSlot.FindSlot(group.m_units.Find(u => u.m_unitData.m_isHero).m_transform.gameObject, FxSlotName.Head).position;
                }
                else if (p_targetChoice == TargetChoice.MyGroup)
                {
                    position = group.m_move.Centroid;
                }
                else if (p_targetChoice == TargetChoice.MyTargetedUnit)
                {
                    // With no current target the position stays zero and is handled by the
                    // fallback below.
                    Unit target = unit.m_targeting.UnitTargeted;
                    if (target != null)
                    {
                        position = FxSlot.FindSlot(target.m_transform.gameObject, FxSlotName.Head).position;
                    }
                }
                else if (p_targetChoice == TargetChoice.MyTargetedGroup)
                {
                    Unit target = unit.m_targeting.UnitTargeted;
                    if (target != null)
                    {
                        position = target.m_group.m_move.Centroid;
                    }
                }
                else if (p_targetChoice == TargetChoice.Custom)
                {
                    // Custom reads the position from a named shared context rather than the
                    // sequence's own; the value must be exactly a Vector3 or it is ignored.
                    Dictionary<string, object> context = SharedContext.GetContext(p_sharedContext);
                    if (context != null && context.ContainsKey(p_positionName) && context[p_positionName].GetType() == typeof(Vector3))
                    {
                        position = (Vector3)context[p_positionName];
                    }
                }

                // Zero doubles as the "not found" marker, so any choice that produced no position,
                // or one exactly at the origin, is replaced by the group centroid; without a group
                // it stays zero.
                if (position == Vector3.zero && group != null)
                {
                    position = group.m_move.Centroid;
                }

                renderer.material.SetVector(propertyName, new Vector4(position.x, position.y, position.z, 1f));
            }
        }
    }

    /// <summary>
    /// Keeps the Units and Groups from the list under p_groupOrigin whose flag test equals p_value;
    /// for example, p_value false keeps those that lack the flag. If the origin key is missing,
    /// nothing is written and any earlier destination list stays as it was.
    /// </summary>
    public static void FilterByTag(Sequence p_sequence, CustomStep p_step, string p_groupOrigin, bool p_onGroup, UnitFlag p_flag, bool p_value, string p_groupDest, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_groupOrigin))
        {
            IList result = new List<object>();
            // The origin value is used as an IList, so it must hold a list; elements that are
            // neither Unit nor Group are dropped.
            IList source = p_sequence.m_context[p_groupOrigin] as IList;
            for (int i = 0; i < source.Count; i++)
            {
                Unit u = source[i] as Unit;
                Group gp = source[i] as Group;
                if (u != null)
                {
                    // With p_onGroup a unit is judged by its group's flag, and a unit without a
                    // group is dropped; without it the unit's own flag is tested.
                    if ((p_onGroup && u.m_group != null && u.m_group.HasFlag(p_flag) == p_value) ||
                       (!p_onGroup && u.HasFlag(p_flag) == p_value))
                    {
                        result.Add(u);
                    }
                }
                else if (gp != null)
                {
                    // Groups have no per-unit test, so they are kept only in p_onGroup mode and
                    // always dropped otherwise.
                    if (p_onGroup && gp.HasFlag(p_flag) == p_value)
                    {
                        result.Add(gp);
                    }
                }
            }

            // A second run with the same destination key overwrites the earlier list.
            p_sequence.m_context[p_groupDest] = result;
        }
    }

    /// <summary>
    /// Splits every group of team p_team into near and far lists by the horizontal circle test in
    /// Intersects, centred on the Vector3 stored under p_location. Work is done only when a
    /// location key and at least one output key are given, and each list is written only under its
    /// own non-empty key.
    /// </summary>
    public static void GetGroupsNear(Sequence p_sequence, CustomStep p_step, string p_location, float p_sourceRange, float p_targetRange, TeamPlayer p_team, string p_groups, string p_groupsFar, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<Group> groupsNear = new List<Group>();
        List<Group> groupsFar = new List<Group>();

        if (string.IsNullOrEmpty(p_location) == false)
        {
            if (string.IsNullOrEmpty(p_groups) == false || string.IsNullOrEmpty(p_groupsFar) == false)
            {
                Vector3 sourcePos = (Vector3)p_sequence.m_context[p_location];

                for (int i = 0; i < Group.m_allGroups.Count; i++)
                {
                    Group gp = Group.m_allGroups[i];
                    if (gp.m_team == p_team)
                    {
                        // Check intersection
                        if (Intersects(p_sourceRange, sourcePos, p_targetRange, gp.m_move.Centroid))
                        {
                            groupsNear.Add(gp);
                        }
                        else
                        {
                            groupsFar.Add(gp);
                        }
                    }
                }

                if (string.IsNullOrEmpty(p_groups) == false)
                {
                    p_sequence.m_context[p_groups] = groupsNear;
                }
                if (string.IsNullOrEmpty(p_groupsFar) == false)
                {
                    p_sequence.m_context[p_groupsFar] = groupsFar;
                }
            }
    
        }
    }

    /// <summary>
    /// Tests whether two circles on the XZ plane overlap, ignoring height, by comparing squared
    /// distances so no square root is needed. Touching counts as overlapping: radii 2 and 3 with
    /// centres 5 apart on x give 25 &lt;= 25, which is true.
    /// </summary>
    public static bool Intersects(float p_radiusSource, Vector3 p_centerSource, float p_radiusTarget, Vector3 p_centerTarget)
    {
        float dx = p_centerSource.x - p_centerTarget.x;
        float dz = p_centerSource.z - p_centerTarget.z;
        float R = p_radiusTarget + p_radiusSource;

        return (dx * dx + dz * dz <= R * R);
    }

    /// <summary>
    /// Acts on the sequence's default element and does nothing unless it is a Group with a
    /// selection; RemoveSelection below uses the same element and passes the same kind of key.
    /// </summary>
    public static void AddSelection(Sequence p_sequence, CustomStep p_step, GameObject p_prefab, string p_key, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Group group = p_sequence.GetElement() as Group;

        if (group != null && group.m_selection != null)
        {
            group.m_selection.AddSelection(p_prefab, p_key);
        }
    }

    public static void RemoveSelection(Sequence p_sequence, CustomStep p_step, string p_key, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Group group = p_sequence.GetElement() as Group;

        if (group != null && group.m_selection != null)
        {
            group.m_selection.RemoveSelection(p_key);
        }
    }

    /// <summary>
    /// Clears selections on every group in the global list, not just on groups tied to this
    /// sequence.
    /// </summary>
    public static void RemoveAllSelections(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        for (int i = 0; i < Group.m_allGroups.Count; i++)
        {
            Group group = Group.m_allGroups[i];
            if (group.m_selection != null)
            {
                group.m_selection.RemoveAllSelections();
            }
        }
    }



    /// <summary>
    /// Sends every Group resolved from p_groups to the same stored position; other element types
    /// are skipped. If the key is missing or its value is not exactly a Vector3, no group moves.
    /// </summary>
    public static void TeleportGroups(Sequence p_sequence, CustomStep p_step, string p_groups, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        IList groups = p_sequence.GetElements(p_groups);
        if (groups != null)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                Group gp = groups[i] as Group;
                if (gp != null && p_sequence.m_context.ContainsKey(p_positionName) && p_sequence.m_context[p_positionName].GetType() == typeof(Vector3))
                {
                    Vector3 position = (Vector3)p_sequence.m_context[p_positionName];

                    gp.m_move.SetTeleportationOrder(position);
                }
            }
        }
    }

    /// <summary>
    /// Uses the owner if it is a Group, or the owner unit's group, and then issues a teleport order
    /// rather than a walk.
    /// </summary>
    public static void TeleportGroup(Sequence p_sequence, CustomStep p_step, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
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

        if (group != null && p_sequence.m_context.ContainsKey(p_positionName) && p_sequence.m_context[p_positionName].GetType() == typeof(Vector3))
        {
            Vector3 position = (Vector3)p_sequence.m_context[p_positionName];

            group.m_move.SetTeleportationOrder(position);
        }
    }

    /// <summary>
    /// Unlike TeleportGroup, this works only when the owner itself is a Group, and it issues a
    /// normal move with the Player move type.
    /// </summary>
    public static void MoveGroup(Sequence p_sequence, CustomStep p_step, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Group group = p_sequence.Agent.Owner as Group;
        if (group != null && p_sequence.m_context.ContainsKey(p_positionName) && p_sequence.m_context[p_positionName].GetType() == typeof(Vector3))
        {
            Vector3 position = (Vector3)p_sequence.m_context[p_positionName];

            group.MoveTo(position, MoveType.Player);
        }
    }

    /// <summary>
    /// Destroys the agent's whole GameObject after p_delay seconds, using Unity's delayed Destroy.
    /// </summary>
    public static void DestroyAgent(Sequence p_sequence, CustomStep p_step, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent != null && agent.m_transform != null)
        {
            GameObject.Destroy(agent.m_transform.gameObject, p_delay);
        }
    }

    /// <summary>
    /// GameObject.Find matches by name and only finds active objects; if several match, only the
    /// one it returns is destroyed.
    /// </summary>
    public static void DestroyGameObject(Sequence p_action, CustomStep p_step, string p_gameObjectName, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        GameObject gameObjectFound = GameObject.Find(p_gameObjectName);
        if (gameObjectFound != null)
        {
            GameObject.Destroy(gameObjectFound, p_delay);
        }
    }

    /// <summary>
    /// Each element is cast to UnityEngine.Object and destroyed after the delay; a Component
    /// element removes only that component, not its GameObject.
    /// </summary>
    public static void DestroyGroupGameObject(Sequence p_sequence, CustomStep p_step, string p_groupName, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_groupName))
        {
            IList groupList = p_sequence.m_context[p_groupName] as IList;
            for (int i = 0; i < groupList.Count; ++i)
            {
                Object obj = groupList[i] as Object;
                GameObject.Destroy(obj, p_delay);
            }
        }
    }

    /// <summary>
    /// Targets the owner, or every element under kTargets. Each target must be a Unit because of
    /// the direct cast, and the first MeleeWeaponTrail in its children has its emission switched on
    /// or off.
    /// </summary>
    public static void EnableTrail(Sequence p_sequence, CustomStep p_step, bool p_onSelf, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> targets = new List<object>();
        if (p_onSelf)
        {
            targets.Add(p_sequence.Agent.Owner);
        }
        else
        {
            targets.AddRange(p_sequence.GetElements(SequenceSystem.kTargets));
        }

        for (int i = 0; i < targets.Count; i++)
        {
            object obj = targets[i];
            if (obj != null && ((Unit)obj).m_transform != null)
            {
                MeleeWeaponTrail trail = ((Unit)obj).m_transform.GetComponentInChildren<MeleeWeaponTrail>();
                if (trail != null)
                {
                    trail.Emit = p_enable;
                }
            }
        }
    }

    /// <summary>
    /// For each resolved owner that has a sequence agent, finds the named FX slot under the agent's
    /// GameObject and sets that slot object active or inactive; owners without an agent or without
    /// the slot are skipped.
    /// </summary>
    public static void EnableSlot(Sequence p_sequence, CustomStep p_step, string p_slotOwner, FxSlotName p_slotName, bool p_enable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> slotOwners = p_sequence.GetElements(p_slotOwner, null, false);

        for (int i = 0; i < slotOwners.Count; i++)
        {
            object slotOwner = slotOwners[i];
            if (slotOwner != null)
            {
                SequenceAgent agentOwner = SequenceSystem.Agent(slotOwner);
                GameObject go = null;
                Transform slot = null;

                if (agentOwner != null)
                {
                    go = agentOwner.m_transform.gameObject;
                }

                if (go != null)
                {
                    slot = FxSlot.FindSlot(go, p_slotName);
                }

                if (slot != null)
                {
                    slot.gameObject.SetActive(p_enable);
                }
            }
        }
    }

    /// <summary>
    /// Chooses m_mesh when the owner unit is on the current user's team and m_mesh_opp otherwise,
    /// and swaps it into the first child SkinnedMeshRenderer. The owner must be a Unit because of
    /// the direct cast.
    /// </summary>
    public static void SwapMeshData(Sequence p_sequence, CustomStep p_step, MeshSwap p_mesh, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceAgent agent = p_sequence.Agent;
        SkinnedMeshRenderer meshRender = agent.m_transform.GetComponentInChildren<SkinnedMeshRenderer>();
        Unit unit = (Unit)agent.Owner;

        if (meshRender != null)
        {
            if (unit.m_team == Session.UserCurrent.Team)
            {
                meshRender.sharedMesh = p_mesh.m_mesh;
            }
            else
            {
                meshRender.sharedMesh = p_mesh.m_mesh_opp;
            }
        }
    }

    /// <summary>
    /// Enables only the renderer at p_index and disables the others, leaving the one at p_exclude
    /// untouched; a negative p_exclude excludes none. With three renderers, index 1 and exclude 2,
    /// renderer 0 is turned off, renderer 1 on, and renderer 2 keeps its state. Inactive children
    /// are included, and an out-of-range index turns every non-excluded renderer off.
    /// </summary>
    public static void ToggleSkinnedMeshRenderer(Sequence p_sequence, CustomStep p_step, int p_index, int p_exclude, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent.m_transform != null)
        {
            SkinnedMeshRenderer[] rendererList = agent.m_transform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            if (rendererList.Length > 0)
            {
                for (int i = 0; i < rendererList.Length; ++i)
                {
                    if (i != p_exclude || p_exclude < 0)
                    {
                        rendererList[i].enabled = (i == p_index);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Reads the agent's own context, not the sequence's. An enumerable value is treated as an
    /// IList of entries, and any other value as a single entry; each entry must be a GameObject and
    /// gets a uniform local scale.
    /// </summary>
    public static void ResizeObject(Sequence p_sequence, CustomStep p_step, string p_targetGroup, float p_newScale, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent != null && agent.m_context != null && agent.m_context.ContainsKey(p_targetGroup))
        {
            List<object> elementList = new List<object>();
            if (typeof(IEnumerable).IsAssignableFrom( agent.m_context[p_targetGroup].GetType()))
            {
                IList list = (IList)agent.m_context[p_targetGroup];
                for (int i = 0; i < list.Count; ++i)
                {
                    object obj = list[i];
                    elementList.Add(obj);
                }
            }
            else
            {
                elementList.Add(agent.m_context[p_targetGroup]);
            }

            for (int j = 0; j < elementList.Count; j++)
            {
                GameObject obj = (GameObject)elementList[j];
                obj.transform.localScale = new Vector3(p_newScale, p_newScale, p_newScale);
            }
        }
    }

    /// <summary>
    /// Random.Range with float arguments picks a delay between p_minTime and p_maxTime inclusive;
    /// the timing and the event are then handled exactly as in Delay.
    /// </summary>
    public static void DelayRandom(Sequence p_action, CustomStep p_step, float p_minTime, float p_maxTime, string p_delayedEvent, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceSystem.ActionCoroutine(DelayedNotif(p_action, p_delayedEvent, Random.Range(p_minTime, p_maxTime), p_notificationParameter));
    }

    public static void Delay(Sequence p_action, CustomStep p_step, float p_time, string p_delayedEvent, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceSystem.ActionCoroutine(DelayedNotif(p_action, p_delayedEvent, p_time, p_notificationParameter));
    }

    /// <summary>
    /// Counts the delay down by each frame's deltaTime and then raises p_eventTriggered on the same
    /// sequence, passing the original notification parameter. Because the loop runs while the timer
    /// is &gt;= 0, a zero delay still waits one frame; a negative delay fires without waiting.
    /// </summary>
    static IEnumerator DelayedNotif(Sequence p_action, string p_eventTriggered, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        float timer = p_delay;
        while (timer >= 0)
        {
            yield return 0;
            timer -= Time.deltaTime;
        }
        p_action.HandleEvent(p_eventTriggered, p_notificationParameter);
    }


    /// <summary>
    /// Copies one float into all four channels, so 0.5 gives (0.5,0.5,0.5,0.5). That value is
    /// written to the _FlashColor property of each target unit's first child SkinnedMeshRenderer
    /// material, and targets are chosen as in EnableTrail.
    /// </summary>
    public static void ChangeColor(Sequence p_sequence, CustomStep p_step, float p_newColor, bool p_onSelf, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> targets = new List<object>();
        if (p_onSelf)
        {
            targets.Add(p_sequence.Agent.Owner);
        }
        else
        {
            targets.AddRange(p_sequence.GetElements(SequenceSystem.kTargets));
        }

        Color colorFlash = new Vector4(p_newColor, p_newColor, p_newColor, p_newColor);

        for (int i = 0; i < targets.Count; i++)
        {
            object obj = targets[i];
            if (obj != null && ((Unit)obj).m_transform != null)
            {
                SkinnedMeshRenderer renderer = ((Unit)obj).m_transform.GetComponentInChildren<SkinnedMeshRenderer>();
                if (renderer != null)
                {
                    renderer.material.SetColor("_FlashColor", colorFlash);
                }
            }
        }
    }

    public static void StartBattle(Sequence p_action, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        BattleSystem.ForceStartBattle();
    }

    /// <summary>
    /// The prefab must have a RectTransform, and the value under p_pos must be a boxed Vector2, not
    /// a Vector3, because it is unboxed directly. The optional sequence then plays on the new
    /// object with this sequence's context dictionary.
    /// </summary>
    public static void InstantiateUI(Sequence p_sequence, CustomStep p_step, GameObject p_prefab, string p_pos, SequenceData p_sequenceData, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_prefab != null && p_sequence.m_context.ContainsKey(p_pos))
        {
            GameObject obj = GameObject.Instantiate(p_prefab);
            obj.GetComponent<RectTransform>().anchoredPosition = (Vector2)p_sequence.m_context[p_pos];

            if (p_sequenceData != null)
            {
                SequenceSystem.PlaySequence(p_sequenceData, p_sequence.m_context, obj, obj.transform, null);
            }
        }
    }

    /// <summary>
    /// Same as InstantiatePrefab, except that the prefab is taken from the context; nothing happens
    /// unless the stored value is a GameObject.
    /// </summary>
    public static void InstantiatePrefabVariable(Sequence p_sequence, CustomStep p_step, string p_prefabVariable, string p_positionKey, string p_rotationKey, string p_childOf, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_prefabVariable))
        {
            GameObject prefab = p_sequence.m_context[p_prefabVariable] as GameObject;
            if (prefab != null)
            {
                ActionSystemCustomMethod.InstantiatePrefab(p_sequence, p_step, prefab, p_positionKey, p_rotationKey, p_childOf, p_saveKey, p_notificationParameter);
            }
        }
    }

    /// <summary>
    /// Position defaults to zero and rotation is optional, each read from the context only when its
    /// key is given and present. The values are unboxed, so they must be stored as Vector3 and
    /// Quaternion.
    /// </summary>
    public static void InstantiatePrefab(Sequence p_sequence, CustomStep p_step, GameObject p_prefab, string p_positionKey, string p_rotationKey, string p_childOf, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Vector3 position = Vector3.zero;
        if (string.IsNullOrEmpty(p_positionKey) == false && p_sequence.m_context.ContainsKey(p_positionKey))
        {
            position = (Vector3)p_sequence.m_context[p_positionKey];
        }
        Quaternion? nullableRotation = null;
        if (string.IsNullOrEmpty(p_rotationKey) == false && p_sequence.m_context.ContainsKey(p_rotationKey))
        {
            nullableRotation = (Quaternion)p_sequence.m_context[p_rotationKey];
        }

        GameObject obj = GameObject.Instantiate(p_prefab);
        Transform tFx = obj.transform;

        // A non-empty p_childOf must exist in the context; it may hold a Transform or any
        // Component, whose transform is used. Any other value leaves the object unparented.
        if (string.IsNullOrEmpty(p_childOf) == false)
        {
            Transform tParent = p_sequence.m_context[p_childOf] as Transform;
            if (tParent == null)
            {
                Component parentComp = p_sequence.m_context[p_childOf] as Component;
                if (parentComp != null)
                {
                    tParent = parentComp.transform;
                }
            }

            if (tParent != null)
            {
                tFx.parent = tParent;
            }
        }

        // Position is taken worldspace position, if the object has local space, it will be taken from local position
        if (obj.transform.parent == null)
        {
            tFx.position = position;
            if (nullableRotation.HasValue)
            {
                tFx.rotation = nullableRotation.Value;
            }
        }
        else
        {
            // When parented, a missing rotation resets the local rotation to identity, whereas an
            // unparented object keeps the rotation it was instantiated with.
            tFx.localPosition = position;
            tFx.localRotation = Quaternion.identity;
            if (nullableRotation.HasValue)
            {
                tFx.localRotation = nullableRotation.Value;
            }
        }

        // Saving the instance lets later steps such as DestroyContextGameObject or
        // GetObjectTransformInfo find it by key.
        if (string.IsNullOrEmpty(p_saveKey) == false)
        {
            p_sequence.m_context[p_saveKey] = obj;
        }
    }

    /// <summary>
    /// Destroys every GameObject resolved from the key after p_delay seconds; entries of other
    /// types are ignored, and nothing happens when the key is empty or absent.
    /// </summary>
    public static void DestroyContextGameObject(Sequence p_sequence, CustomStep p_step, string p_gameObjectKey, float p_delay, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (string.IsNullOrEmpty(p_gameObjectKey) == false)
        {
            if (p_sequence.m_context.ContainsKey(p_gameObjectKey))
            {
                List<object> gameObjectList = p_sequence.GetElements(p_gameObjectKey, null, false);
                for (int i = 0; i < gameObjectList.Count; ++i)
                {
                    object gameObj = gameObjectList[i];
                    GameObject gameObjectFound = gameObj as GameObject;
                    if (gameObjectFound != null)
                    {
                        GameObject.Destroy(gameObjectFound, p_delay);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stores the owner group's unit list, or the owner unit's group's list, under the key. It
    /// stores the list object itself, so later changes to the group's membership show through it.
    /// </summary>
    public static void GetSquad(Sequence p_sequence, CustomStep p_step, string p_groupName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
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

        if (group != null)
        {
            // Removing first is required because Dictionary.Add throws on a key that already
            // exists.
            if (p_sequence.m_context.ContainsKey(p_groupName))
            {
                p_sequence.m_context.Remove(p_groupName);
            }
            p_sequence.m_context.Add(p_groupName, group.m_units);
        }
    }

    /// <summary>
    /// Stores the first hero unit of the owner's group; if the group has no hero, the key is left
    /// untouched and keeps any earlier value.
    /// </summary>
    public static void GetHero(Sequence p_sequence, CustomStep p_step, string p_groupName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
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

        if (group != null)
        {
            Unit hero = group.m_units.Find(h => h.m_unitData.m_isHero == true);

            if (hero != null)
            {
                if (p_sequence.m_context.ContainsKey(p_groupName))
                {
                    p_sequence.m_context.Remove(p_groupName);
                }
                p_sequence.m_context.Add(p_groupName, hero);
            }
        }
    }




    /// <summary>
    /// Spawns a new GameObject carrying a NavMeshPathFollower and binds it as a sequence agent. It
    /// sets where notifications go, optionally starts a sequence on the follower, saves the
    /// follower under p_saveObjectKey, and builds the waypoint list from the value under p_pathKey.
    /// Load is called only after every field has been set. Nothing happens if the path key is
    /// missing.
    /// </summary>
    public static void CreateNavMeshPathFollower(Sequence p_sequence, CustomStep p_step, string p_pathKey, float p_speed, bool p_agentUpdateRotation, string p_saveObjectKey, float p_notifyDistanceProgress, string p_notifyProgress, string p_notifyAtEnd, string p_notifyObject, SequenceData p_sequenceFollower, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        if (p_sequence.m_context.ContainsKey(p_pathKey))
        {
            NavMeshPathFollower follower = new GameObject("NavMeshPathFollower", typeof(NavMeshPathFollower)).GetComponent<NavMeshPathFollower>();
            SequenceSystem.Bind(follower, follower.transform);

            // Notify object
            if (string.IsNullOrEmpty(p_notifyObject) == false)
            {
                follower.m_notifySequenceObject = p_sequence.GetElement(p_notifyObject);
            }
            else
            {
                follower.m_notifySequenceObject = p_sequence.GetElement(SequenceSystem.kSelf);
            }

            // Binding notify object if needed
            if (SequenceSystem.Agent(follower.m_notifySequenceObject) == null)
            {
                SequenceSystem.Bind(follower.m_notifySequenceObject, follower.transform);
            }

            // Checks if we need to play a sequence on follower
            if (p_sequenceFollower != null)
            {
                if (SequenceSystem.Agent(follower) == null)
                {
                    SequenceSystem.Bind(follower, follower.transform);
                }
                SequenceSystem.PlaySequence(p_sequenceFollower, follower);
            }

            p_sequence.m_context[p_saveObjectKey] = follower;

            object pathObj = p_sequence.m_context[p_pathKey];

            // A single stored Vector3 becomes a one-waypoint path; otherwise the value must be an
            // IList whose items all unbox to Vector3.
            if (pathObj.GetType() == typeof(Vector3))
            {
                pathObj = new List<Vector3>() { (Vector3)pathObj};
            }
            else
            {
                List<Vector3> path = new List<Vector3>();
                IList source = p_sequence.m_context[p_pathKey] as IList;
                for (int i = 0; i < source.Count; i++)
                {
                    object obj = source[i];
                    path.Add((Vector3)obj);
                }
                pathObj = path;
            }

            follower.m_waypoints = (List<Vector3>)pathObj;
            follower.m_speed = p_speed;
            follower.m_agentUpdateRotation = p_agentUpdateRotation;
            follower.m_notifyProgressDistance = p_notifyDistanceProgress;
            follower.m_notifyProgress = p_notifyProgress;
            follower.m_notifyAtEnd = p_notifyAtEnd;
            follower.m_destroyAtEnd = true;

            follower.Load();

        }
    }

    /// <summary>
    /// The key must exist. For a GameObject or a Component subclass it saves world position,
    /// rotation and lossyScale, each only under a non-empty key; any other type is logged as an
    /// error and nothing is saved.
    /// </summary>
    public static void GetObjectTransformInfo(Sequence p_sequence, CustomStep p_step, string p_objectKey, string p_savePositionKey, string p_saveRotationKey, string p_saveScaleKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        object obj = p_sequence.m_context[p_objectKey];

        if (obj.GetType() == typeof(GameObject) || obj.GetType().IsSubclassOf(typeof(Component)))
        {
            // Force Object to transform to get Position, Rotation and Scale
            GameObject go = obj as GameObject;
            Transform tFound = go != null ? go.transform : ((Component)obj).transform;

            if (string.IsNullOrEmpty(p_savePositionKey) == false)
            {
                p_sequence.m_context[p_savePositionKey] = tFound.position;
            }

            if (string.IsNullOrEmpty(p_saveRotationKey) == false)
            {
                p_sequence.m_context[p_saveRotationKey] = tFound.rotation;
            }

            if (string.IsNullOrEmpty(p_saveScaleKey) == false)
            {
                p_sequence.m_context[p_saveScaleKey] = tFound.lossyScale;
            }
        }
        else
        {
            Debug.LogError("[ActionSystemCustomMethod GetObjectTransformInfo] " + p_objectKey + " is not a GameObject nor a Component, it's a " + obj.GetType());
        }
    }

    /// <summary>
    /// An empty group name falls back to kSelf; nothing is written unless the element resolves to a
    /// Group.
    /// </summary>
    public static void GetSquadCentroid(Sequence p_sequence, CustomStep p_step, string p_groupName, string p_positionName, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        string targetName = SequenceSystem.kSelf;
        if (string.IsNullOrEmpty(p_groupName) == false)
        {
            targetName = p_groupName;
        }
        Group group = p_sequence.GetElement(targetName) as Group;
        if (group != null)
        {
            p_sequence.m_context[p_positionName] = group.m_move.Centroid;
        }
    }

    /// <summary>
    /// Reads the team from an owner that is a Group or a Unit; for any other owner nothing is
    /// written. Boxing a nullable that has a value stores a plain TeamPlayer, so readers can unbox
    /// it as TeamPlayer.
    /// </summary>
    public static void GetTeam(Sequence p_sequence, CustomStep p_step, string p_saveVariable, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        object selfOwner = p_sequence.Agent.Owner;
        TeamPlayer? teamPlayer = null;

        Group group = selfOwner as Group;
        Unit unit = selfOwner as Unit;

        if (group != null)
        {
            teamPlayer = group.m_team;
        }
        else if (unit != null)
        {
            teamPlayer = unit.m_team;
        }

        if (teamPlayer.HasValue)
        {
            p_sequence.m_context[p_saveVariable] = teamPlayer;
        }
    }

    /// <summary>
    /// A sequence stored under p_sequenceDataKey replaces the one passed in; the chosen sequence
    /// plays on the owner with this sequence's context.
    /// </summary>
    public static void PlaySequenceSelf(Sequence p_sequence, CustomStep p_step, SequenceData p_sequenceData, string p_sequenceDataKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceData sequenceData = p_sequenceData;
        if (string.IsNullOrEmpty(p_sequenceDataKey) == false && p_sequence.m_context.ContainsKey(p_sequenceDataKey))
        {
            sequenceData = (SequenceData)p_sequence.m_context[p_sequenceDataKey];
        }

        SequenceSystem.PlaySequence(sequenceData, p_sequence.Agent.Owner, p_sequence.m_context);
    }

    /// <summary>
    /// Picks the owner unit, or else the group's hero, or else the group's first unit, and queues
    /// the sequence through the command system by unit id rather than playing it directly; an empty
    /// group or any other owner queues nothing.
    /// </summary>
    public static void PlayCommandSequence(Sequence p_sequence, CustomStep p_step, SequenceData p_sequenceData, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        object selfOwner = p_sequence.Agent.Owner;
        Unit selfUnit = selfOwner as Unit;

        if (selfUnit == null)
        {
            Group group = selfOwner as Group;
            if (group != null)
            {
                selfUnit = group.m_units.Find(u => u.m_unitData.m_isHero == true);
                if (selfUnit == null && group.m_units.Count > 0)
                {
                    selfUnit = group.m_units[0];
                }
            }
        }

        if (selfUnit != null)
        {
            CommandSystem.AddCommand(new CommandPlaySequence(p_sequenceData, selfUnit.m_id, p_sequence.m_context));
        }
    }

    /// <summary>
    /// Collects targets from the agent's context the same way ResizeObject does. Each target gets a
    /// fresh context holding this owner as source and this sequence's kSelfPos as source position,
    /// and kSelfPos must be present. Objects with an agent play through it, plain GameObjects play
    /// with their transform and Animator, and anything else is skipped.
    /// </summary>
    public static void PlaySequenceOnGroupFromAgentContext(Sequence p_sequence, CustomStep p_step, SequenceData p_sequenceData, string p_targetGroup, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        SequenceAgent agent = p_sequence.Agent;
        if (agent != null && agent.m_context != null && agent.m_context.ContainsKey(p_targetGroup))
        {
            List<object> elementList = new List<object>();
            if (typeof(IEnumerable).IsAssignableFrom(agent.m_context[p_targetGroup].GetType()))
            {
                IList list = (IList)agent.m_context[p_targetGroup];
                for (int i = 0; i < list.Count; ++i)
                {
                    object obj = list[i];
                    elementList.Add(obj);
                }
            }
            else
            {
                elementList.Add(agent.m_context[p_targetGroup]);
            }


            for (int j = 0; j < elementList.Count; j++)
            {
                object obj = elementList[j];
                Dictionary<string, object> context = new Dictionary<string, object>();
                context.Add(SequenceSystem.kSource, p_sequence.Agent.Owner);
                context.Add(SequenceSystem.kSourcePos, p_sequence.m_context[SequenceSystem.kSelfPos]);

                GameObject gameObject = obj as GameObject;
                SequenceAgent agnt = SequenceSystem.Agent(obj);

                if (agnt != null)
                {
                    SequenceSystem.PlaySequence(p_sequenceData, obj, context);
                }
                else if (gameObject != null)
                {
                    SequenceSystem.PlaySequence(p_sequenceData, context, gameObject, gameObject.transform,gameObject.GetComponent<Animator>());
                }
            }
        }
    }

    /// <summary>
    /// Does the same as PlaySequenceOnGroupFromAgentContext, but takes its targets from GetElements
    /// on this sequence, passing the notification parameter.
    /// </summary>
    public static void PlaySequence(Sequence p_sequence, CustomStep p_step, SequenceData p_sequenceData, string p_targetGroup, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        List<object> elementList = p_sequence.GetElements(p_targetGroup, p_notificationParameter);

        for (int i = 0; i < elementList.Count; i++)
        {
            object obj = elementList[i];

            Dictionary<string, object> context = new Dictionary<string, object>();
            context.Add(SequenceSystem.kSource, p_sequence.Agent.Owner);
            context.Add(SequenceSystem.kSourcePos, p_sequence.m_context[SequenceSystem.kSelfPos]);

            GameObject gameObject = obj as GameObject;
            SequenceAgent agent = SequenceSystem.Agent(obj);

            if (agent != null)
            {
                SequenceSystem.PlaySequence(p_sequenceData, obj, context);
            }
            else if (gameObject != null)
            {
                SequenceSystem.PlaySequence(p_sequenceData, context, gameObject, gameObject.transform, gameObject.GetComponent<Animator>());
            }
        }
    }

    /// <summary>
    /// The index must be a boxed int, and an objective with that id must exist, because the Find
    /// result is used directly.
    /// </summary>
    public static void GetObjectivePosition(Sequence p_sequence, CustomStep p_step, string p_indexKey, string p_savePositionKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Dictionary < string, object > context = p_sequence.m_context;
        if (context.ContainsKey(p_indexKey))
        {
            int index = (int)context[p_indexKey];
            Vector3 objPos = Objective.m_allObjectives.Find(o => o.m_id == index).m_transform.position;
            context[p_savePositionKey] = objPos;
        }
    }

    public static void Log(Sequence p_sequence, CustomStep p_step, string p_log, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Debug.Log(p_log);
    }

    /// <summary>
    /// Debug.Break pauses the Unity editor at the end of the current frame.
    /// </summary>
    public static void Break(Sequence p_sequence, CustomStep p_step, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Debug.Break();
    }

    public static void LogValue(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_key, bool p_dynamicKey, string p_log, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
    }


    /// <summary>
    /// A non-empty p_sharedContext replaces the sequence's own context with that named shared one;
    /// the dictionary is formatted into val and logged after p_log.
    /// </summary>
    public static void LogContext(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_log, EVDENIX.Unity.NotificationParameter p_notificationParameter = null)
    {
        Dictionary<string, object> context = p_sequence.m_context;
        if (string.IsNullOrEmpty(p_sharedContext) == false)
        {
            context = SharedContext.GetContext(p_sharedContext);
        }
        string val = string.Empty;
        EVDENIX.Unity.Utils.DisplayDictionaryString(ref val, context);
        Debug.Log(p_log + " context = " + val);
    }


}
