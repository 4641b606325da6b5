/*
 * Holds one squad's setup: a hero, a list of troop UnitData, a deploy position, an optional move
 * order and bonuses. The editing calls change these lists, and through AssignUnitInGroup they
 * create or reuse runtime units and attach them to the squad's Group; several of them publish
 * notifications and set AutoSaveSystem.Dirty. The number of troops that fit is the lower of what
 * the hero can lead, read from its bundle, and what the roster or camp offers. JSON and
 * GetDataString serialise the squad.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EVDENIX.GUI;
using MiniJSON;

public class Squad
{
    public Squad(Army p_army)
    {
        // Held weakly so the squad does not keep its army alive; GetArmy returns null once the
        // army is gone.
        _army = new System.WeakReference(p_army);
    }

    public static Squad Selected
    {
        get { return _selected; }
        set
        {
            // Listeners are notified only on a real change, so setting the same squad twice
            // publishes once.
            if (_selected != value)
            {
                _selected = value;
                NotificationSystem.Publish(new SquadSelectionEvent());
            }
        }
    }
    
    public Army GetArmy
    {
        get
        {
            if (_army != null)
            {
                return _army.Target as Army;
            }
            return null;
        }
    }
    
    public UnitData UnitType
    {
        get
        {
            // Lazily takes the first non-hero entry of m_units and caches it. While no such entry
            // exists, it stays null and is searched again on each read.
            if (_unitType == null && m_units.Count > 0)
            {
                _unitType = m_units.Find(u => !u.m_isHero);
            }
            return _unitType;
        }

        set
        {
            _unitType = value;
        }
    }
    
    public Vector3 Position
    {
        get
        {
            return _position;
        }
    }

    public bool CanEditOrder
    {
        get
        {
            // Once the tutorial is done, the stored flag no longer matters and orders are always
            // editable.
            return _candEditOrder || Session.UserCurrent.TutoState == TutorialState.Done;
        }
        set
        {
            _candEditOrder = value;
            NotificationSystem.Publish(new OrderSelectionEvent());
        }
    }

    public float RadiusBase
    {
        get
        {
            // Recomputed only when the unit count changes. A zero result, as in the initial state
            // with no units, falls back to the minimum radius.
            if (_lastUnitCount != m_units.Count)
            {
                _lastUnitCount = m_units.Count;
                _radius = Radius(m_units.Count);
            }
            if (_radius == 0.0f)
            {
                _radius = Session.Data.m_groupRadiusMin;
            }
            return _radius;
        }
    }

    public float Radius(int p_nbUnit)
    {
        // Mathf.Lerp clamps its factor to 0..1, so counts above m_groupUnitMax give the maximum.
        // Example: min 2, max 6, a unit max of 10 and 5 units give 4.
        return Mathf.Lerp(Session.Data.m_groupRadiusMin, Session.Data.m_groupRadiusMax, ((float)p_nbUnit) / Session.Data.m_groupUnitMax);
    }

	public Dictionary<string, object> JSON(bool p_passive, bool p_PVE = false)
	{
        // Without both a hero and a troop type, null is returned unless p_PVE is set.
        if ((m_hero != null && UnitType != null) || p_PVE)
        {
            Dictionary<string,object> json = new Dictionary<string,object>();
        
            List<Dictionary<string,object>> listUnitJson = new List<Dictionary<string,object>>();
            var unitData = UnitType;
            if (unitData != null)
            {
                // Only troops whose name key matches the squad's type are counted.
                var number = m_units.FindAll(u => u.m_nameKey == unitData.m_nameKey).Count;
                var jsonUnit = new Dictionary<string, object>();
                jsonUnit.Add("name_key", unitData.m_nameKey);
                jsonUnit.Add("quantity", number);
                listUnitJson.Add(jsonUnit);
            }

            
            json.Add("units", listUnitJson);

            if (m_hero != null)
            {
                json.Add("hero", m_hero.m_nameKey);
                // Passive saves take the hero level from the owning army and leave it out if the
                // army is gone; other saves read it from the evolution container.
                if(p_passive)
                {
                    Army army = GetArmy;
                    if(army!=null)
                        json.Add("level", army.LevelForUnit(m_hero));
                }
                else
                {
                    json.Add("level", UnitEvolutionsContainer.GetUnitLevel(m_hero, SortType.All));
                }
            }

            // The nested data is stored as a serialised JSON string, not as a nested object.
            string strData = GetDataString(p_passive);

            json.Add("data", strData);

		    return json;
        }
        return null;
	}

    private string GetDataString(bool p_passive)
    {
        Dictionary<string, object> jsonData = new Dictionary<string, object>();

        jsonData.Add("number", m_index); 

        if (UnitType != null)
        {
            jsonData.Add("unit_type", UnitType.m_nameKey);
        }

        // Deployment is written only for passive saves with a finite position.
        if(p_passive && !float.IsInfinity(_position.x) && !float.IsInfinity(_position.y) && !float.IsInfinity(_position.z))
        {
            Dictionary<string, object> deploymentListDico = new Dictionary<string, object>();

            deploymentListDico.Add("position", _position.ToString());

            if (m_order != null)
            {
                deploymentListDico.Add("command", m_order.JSON);
            }

            jsonData.Add("deployment", deploymentListDico);
        }

        // m_metaData is rebuilt here with one bonus JSON entry per bonus, so it reflects the
        // bonuses as of the last serialisation.
        m_metaData.Clear();

        string bonusStr = string.Empty;
        for (int i = 0; i < m_bonuses.Count; ++i)
        {
            var bonus = m_bonuses[i];
            if (!string.IsNullOrEmpty(bonusStr))
            {
                // Bonuses are joined with ';' and have no trailing separator.
                bonusStr += ";";
            }
            bonusStr += bonus.JSON();
            m_metaData.Add(bonus.JSON());
        }

        jsonData.Add("bonus", bonusStr);

        string strData = Json.Serialize(jsonData);

        return strData;
    }

    public void AddBonus(ISquadBonus p_bonus)
    {
        m_bonuses.Add(p_bonus);
        // Bind runs before Load so the bonus knows its squad while loading.
        p_bonus.Bind(this);
        p_bonus.Load();
    }

    public void RemoveBonus(BonusType p_bonusType)
    {
        // Only the first bonus of that type is unloaded and removed.
        var bonus = m_bonuses.Find(b => b.GetBonusType() == p_bonusType);
        if (bonus != null)
        {
            bonus.Unload();
            m_bonuses.Remove(bonus);
        }
    }

    public void ClearBonuses()
    {
        for (int i = 0; i < m_bonuses.Count; ++i)
        {
            var bonus = m_bonuses[i];
            bonus.Unload();
        }
        m_bonuses.Clear();
    }

    public void Load()
    {
        // Starts with no bonuses, then spawns the hero before the troops.
        ClearBonuses();

        if (m_hero != null)
        {
            AssignUnitInGroup(m_hero);
        }
        
        List<UnitData> units = new List<UnitData>();
        // In practice mode, the active team's non-summoned troop type is spawned up to the hero's
        // full capacity, whatever m_units holds.
        if(Session.Practice && m_team == TeamPlayer.Active && UnitType != null && !UnitType.m_summon)
        {
            for(int i=0; i<MaxNumberOfUnit(m_hero, UnitType); ++i)
                units.Add(UnitType);
        }else{
            units.AddRange(m_units);
        }

        for (int i = 0; i < units.Count; ++i)
        {
            var unit = units[i];
            AssignUnitInGroup(unit);
        }
    }

    private void AssignUnitInGroup(UnitData p_unit)
    {
        Unit newUnit = null;
        // During active editing, a new unit is generated only while fewer runtime units of this
        // type exist than the roster's count. Beyond that, an ungrouped unit is reused if it is
        // not training or has finished training. If none qualifies, nothing is assigned.
        if (Session.State == UserState.EditingActive)
        {
            int numUsedInSquad = Unit.m_allUnits.Count((u) => u.m_unitData == p_unit);
            if (numUsedInSquad < Session.UserCurrent.UnitRoster.NumberOfUnit(p_unit, false, null))
            {
                newUnit = DeploymentSystem.GenerateUnit(p_unit, m_team, this, false, false);
            }else{
                for (int i = 0; i < Unit.m_allUnits.Count; ++i)
                {
                    var unit = Unit.m_allUnits[i];
                    if (unit.m_group == null && unit.m_unitData == p_unit)
                    {
                        if(!unit.HasFlag(UnitFlag.Training) || (unit.HasFlag(UnitFlag.Training) && unit.HasFlag(UnitFlag.TrainingEnd)))
                        {
                            newUnit = unit;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // In other states a unit is always generated, mounted when the squad's troop type is
            // mounted.
            newUnit = DeploymentSystem.GenerateUnit(p_unit, m_team, this, false, UnitType != null && UnitType.m_isMounted);
        }

        if (newUnit != null)
        {
            Group.AssignUnit(newUnit, m_team, this);
            NotificationSystem.Publish(new AssignUnitEvent(newUnit));

            NotificationSystem.Publish(new SquadEditionEvent(this));
            AutoSaveSystem.Dirty = true;
        }
        
    }

    private void SelectHero(UnitData p_unit, bool p_generateUnit)
    {
        if (m_hero != p_unit)
        {
            // A change of hero disbands the old hero's unit from the group before the new hero is
            // set.
            if (m_group != null && m_hero != null)
            {
                m_group.DisbandUnitData(m_hero);
            }
            m_hero = p_unit;
            
            NotificationSystem.Publish(new OrderEditionEvent());
        } 
        
        if (p_generateUnit)
        {
            if (p_unit != null)
            {
                AssignUnitInGroup(p_unit);
            }
        
            // Fills with the first troop already in the squad that the hero can lead; failing
            // that, with the first non-hero in Session.AllUnits that has a positive capacity. A
            // null hero has zero capacity for every troop, so nothing is filled.
            var unitFilled = m_units.Find(u=> !u.m_isHero && MaxNumberOfUnit(p_unit, u) > 0);
            if (unitFilled != null)
            {
                Fill(unitFilled);
            }else{
                
                for (int i = 0; i < Session.AllUnits.Count; ++i)
                {
                    var unit = Session.AllUnits[i];
                    if(!unit.m_isHero && MaxNumberOfUnit(p_unit, unit) > 0)
                    {
                        Fill(unit);
                        break;
                    }
                }
            }
        }
    }

    public bool IsCampTooSmall(UnitData p_unit)
    {
        if (p_unit == null)
        {
            return false;
        }

        int maxNumberOfUnit = MaxNumberOfUnit(m_hero, p_unit);

        int numberOfUnit = 0;
        // In passive editing, availability is the roster count for another type, or this squad's
        // own count for its current type. The result is true when the hero could lead more than
        // that.
        if (Session.State == UserState.EditingPassive)
        {
            if (UnitType != p_unit)
            {
                numberOfUnit = Session.UserCurrent.UnitRoster.NumberOfUnit(p_unit, true, Session.UserArmy.m_map);
            }
            else
            {
                numberOfUnit = this.NumberOfUnit(p_unit.m_nameKey);
            }

            return maxNumberOfUnit > numberOfUnit;
        }
        else
        {
            // Otherwise the camp's population is shared out by squad index: lower-indexed squads
            // of the same type reserve their full capacity, and higher-indexed ones reserve what
            // they hold. Example: a population of 20, an earlier squad with capacity 8 and a later
            // one holding 5 leave 7; a hero capacity of 10 with 6 held then returns true. Without
            // a camp, the pool is zero.
            Camp camp = Session.UserCurrent.m_camps.Find(c => c.Data.m_unit == p_unit);
            
            if (camp != null)
            {
                numberOfUnit = camp.EvolutionCurrent.m_maxPopulation;
                    
                List<Squad> activeSquads = Session.UserCurrent.ActiveArmy.m_squads;
                for (int i = 0; i < activeSquads.Count; ++i)
                {
                    Squad squad = activeSquads[i];
                    if (squad.m_index != m_index && squad.UnitType == p_unit)
                    {
                        if (squad.m_index < m_index)
                        {
                            numberOfUnit -= MaxNumberOfUnit(squad.m_hero, p_unit);
                        }
                        else
                        {
                            numberOfUnit -= squad.NumberOfUnit(p_unit.m_nameKey);
                        }
                    }
                }                                
            }
           

            return maxNumberOfUnit > numberOfUnit && (maxNumberOfUnit > NumberOfUnit(p_unit.m_nameKey));
        }
    }

    public bool Fill(UnitData p_unit, Army p_army, bool p_generateUnit = true)
    {
        // The target count is what the squad holds plus what the roster still offers, capped by
        // the hero's capacity. Example: 3 held, 4 available and capacity 6 give 6, so 3 are added;
        // 8 held, 0 available and capacity 6 remove 2.
        int previousNumber = m_units.Count;
        UnitData previousType = _unitType;

        _unitType = p_unit;
        int numberPossibleInThisSquad = Session.UserCurrent.UnitRoster.NumberOfUnit(p_unit, true, p_army.m_map);
        int numberInSquad = NumberOfUnit(p_unit.m_nameKey);

        // Clamp max
        int maxUnit = Mathf.Min(numberInSquad + numberPossibleInThisSquad, MaxNumberOfUnit(m_hero, p_unit));


        // When this type has a count of zero, every entry in m_units is cleared first, which drops
        // any previous troop type.
        if (numberInSquad == 0)
        {
            Unfill();
        }
        else if (numberInSquad > maxUnit)
        {
            for(int i=0; i< numberInSquad - maxUnit; ++i)
            {
                RemoveUnit(p_unit);
            }
        }

        // Units are added only when the roster offers some, and the return value reports the same
        // condition.
        if (numberPossibleInThisSquad > 0)
        {
            for (int i = 0; i < maxUnit - numberInSquad; ++i)
            {
                AddUnit(p_unit, p_army, p_generateUnit);
            }


        }
        // Check if something changed
        if (previousNumber != m_units.Count || previousType != _unitType)
        {
            NotificationSystem.Publish(new SquadEditionEvent(this));
        }


        return (numberPossibleInThisSquad > 0);
    }

    public bool Fill(UnitData p_unit, bool p_generateUnit = true)
    {
        UnitType = p_unit;
        // Roster lookups use the user's army.
        return Fill(p_unit, Session.UserArmy, p_generateUnit);
    }

    public void Unfill()
    {
        // Works on a copy because m_units changes inside the loop; each entry is also disbanded
        // from the group.
        List<UnitData> units = new List<UnitData>();
        units.AddRange(m_units);
        for (int i = 0; i < units.Count; ++i)
        {
            var unit = units[i];
            if (m_group != null)
            {
                m_group.DisbandUnitData(unit);
            }
            m_units.Remove(unit);
        }
        NotificationSystem.Publish(new SquadEditionEvent(this));
    }

    public bool AddUnit(UnitData p_unit, Army p_army, bool p_generateUnit, bool p_selectHero = false)
    {
        // Re-selecting the current hero succeeds without a roster check.
        if (p_selectHero && m_hero == p_unit) return true;

        // Any add needs at least one unit of this type available in the roster for the army's map;
        // otherwise it returns false.
        int numberPossibleInThisSquad = Session.UserCurrent.UnitRoster.NumberOfUnit(p_unit, true, p_army.m_map);

        if (numberPossibleInThisSquad > 0)
        {
            if (p_selectHero)
            {
                if (m_hero != p_unit)
                {
                    SelectHero(p_unit, p_generateUnit);
                }
            }
            else
            {
                m_units.Add(p_unit);

                if (p_generateUnit)
                {
                    AssignUnitInGroup(p_unit);
                }
            }

            return true;
        }
        else
        {
            return false;
        }
        
    }

    public bool AddUnit(UnitData p_unit, bool p_generateUnit, bool p_selectHero = false)
    {
        return AddUnit(p_unit, Session.UserArmy, p_generateUnit, p_selectHero);
    }

    public void RemoveUnit(UnitData p_unit)
    {
        // A hero clears the hero slot, and a troop removes one matching entry. The group then
        // drops the matching unit.
        if (p_unit.m_isHero)
            m_hero = null;
        else
            m_units.Remove(p_unit);

        if (m_group != null)
        {
            m_group.RemoveUnitData(p_unit);
        }
    }

    public void Remove()
    {
        // The order is removed first, then the group (animated only while editing). The squad then
        // leaves the edited plan and active army lists before its bonuses are unloaded and
        // listeners are told.
        RemoveOrder();

        if (m_group != null)
        {
            bool p_animated = Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive;
            m_group.Remove(p_animated);
        }

        if (Session.PlanEdited != null)
        {
            Session.PlanEdited.m_squads.Remove(this);
        }

        Session.UserCurrent.ActiveArmy.m_squads.Remove(this);

        ClearBonuses();

        NotificationSystem.Publish(new RemoveSquadEvent(m_team, m_index));
        NotificationSystem.Publish(new SquadEditionEvent(this));

        AutoSaveSystem.Dirty = true;
    }

    public int NumberOfUnit(string p_unitNameKey)
    {
        int result = 0;

        // When the name matches the hero, the result is 1 and troops are not counted.
        if (m_hero != null && m_hero.m_nameKey == p_unitNameKey)
        {
            ++result;
        }
        else
        {
            for (int i = 0; i < m_units.Count; ++i)
            {
                var unit = m_units[i];
                if (unit.m_nameKey == p_unitNameKey)
                {
                    ++result;
                }
            }
        }

        return result;
    }

    public static int MaxNumberOfUnit(UnitData p_hero, UnitData p_troop)
    {
        int numberMax = 0;

        // No hero means zero capacity, and a hero counts once for itself. Otherwise the limit is
        // the integer stored under the troop's LeadershipName in the hero's bundle, or 0 if it is
        // missing.
        if (p_hero != null)
        {
           if(p_hero == p_troop)
           {
               numberMax = 1;
           }else{
                VariableBundle heroBundle = UnitsBundleManager.GetUnitBundle(p_hero.m_nameKey, false);

                if (heroBundle != null)
                {
                    VariableInt troopMlax = (heroBundle.Get(p_troop.LeadershipName) as VariableInt);
                    if (troopMlax != null)
                    {
                        numberMax = troopMlax.Value;
                    }
                }
           }
        }

        return numberMax;
    }

    public void SetDeployPosition(Vector3 p_position, bool p_deploy, bool p_move)
    {
        if (m_group != null && m_group.m_move != null)
        {
            // The position is pushed away from navmesh edges before being stored, so _position may
            // differ from the argument.
            p_position += m_group.m_move.OffsetFromNavMesh(p_position);
        }
        if (_position != p_position)
        {
            _position = p_position;
            // A changed position marks the order for refresh.
            if (m_order != null)
                m_order.m_dirty = true;
        }
        if(m_group!=null)
        {
            // As requested, the group is placed at the deploy point, sent there as a Player move,
            // or both.
            if (p_deploy)
            {
                m_group.SetDeployPosition(p_position);
            }
            if (p_move)
            {
                m_group.MoveTo(p_position, MoveType.Player);
            }
        }
    }

    public void SetOrder(Vector3 p_position, bool p_isWaypoint)
    {
        // The order is created on first use.
        if (m_order == null)
            m_order = new Order(this);

        if (p_isWaypoint)
        {
            m_order.m_waypointEnabled = true;
            m_order.m_waypoint = p_position;
        }
        else
        {
            m_order.m_destination = p_position;
        }

        // Both legs are measured from the squad position along the navmesh; the waypoint leg is
        // added only when a waypoint is set.
        float distanceToDestination = EVDENIX.Unity.Utils.NavMeshDistance(Position, m_order.m_destination);

        if (m_order.m_waypointEnabled)
        {
            distanceToDestination += EVDENIX.Unity.Utils.NavMeshDistance(Position, m_order.m_waypoint);
        }

        // The waypoint marker is offered only before a waypoint exists, for orders longer than
        // OrderEdition.m_minDistanceToEnableWaypoint, and only once the tutorial is done.
        if (m_order.m_transformWaypoint != null && !m_order.m_waypointEnabled)
        {
            if (distanceToDestination > OrderEdition.m_minDistanceToEnableWaypoint && Session.UserCurrent.TutoState == TutorialState.Done)
            {
                m_order.m_transformWaypoint.gameObject.SetActive(true);
            }
            else
            {
                m_order.m_transformWaypoint.gameObject.SetActive(false);
            }
        }
        
        m_order.m_dirty = true;
        NotificationSystem.Publish(new OrderEditionEvent());
        AutoSaveSystem.Dirty = true;

    }

    public void RemoveOrder()
    {
        if (m_order != null)
        {
            m_order.Remove();
        }
        m_order = null;
        NotificationSystem.Publish(new SquadEditionEvent(this));
        NotificationSystem.Publish(new OrderEditionEvent());
        AutoSaveSystem.Dirty = true;
    }

    public void ExecuteOrder()
    {
        if (m_order != null && m_group != null)
        {
            // Builds the path as waypoint then destination, and marks the order done after handing
            // it to the group.
            List<Vector3> path = new List<Vector3>();
            if (m_order.m_waypointEnabled)
                path.Add(m_order.m_waypoint);
            path.Add(m_order.m_destination);
            
            m_group.MoveToPath(path, MoveType.Player);
            m_order.m_done = true;
        }
    }

    private System.WeakReference _army;
    public double m_time;
    public double m_timeMax;
    public double m_timeCumulated;
    public double m_timeMaxCumulated;
    public TeamPlayer m_team;
    public int m_index;
    public Group m_group;
    public UnitData m_hero;
    private UnitData _unitType;
    public Order m_order;
    private int _lastUnitCount;
    private float _radius;
    public List<UnitData> m_units = new List<UnitData>();
    public List<string> m_metaData = new List<string>();
    public List<ISquadBonus> m_bonuses = new List<ISquadBonus>();
    /// <summary>
    /// Defaults to true, so orders stay editable until the flag is cleared.
    /// </summary>
    private bool _candEditOrder = true;
    private Vector3 _position = Vector3.zero;
    private static Squad _selected = null;
}
