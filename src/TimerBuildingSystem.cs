/*
 * On every physics tick, once PathManager reports that it is initialized, this component advances
 * the timers of the user's camps, storages and mines and of unit evolutions. It publishes the
 * building under construction and the training evolution through static fields. It then recomputes
 * each active squad's training progress by sharing each camp's free population among squads in
 * index order. DontDestroyOnLoad keeps it running across scene loads.
 */
using UnityEngine;
using System;
using EVDENIX;
using System.Collections.Generic;

public class TimerBuildingSystem : MonoBehaviour
{
	/// <summary>
	/// Camps, storages and mines are scanned in that order, and each match overwrites the last one,
	/// so a mine in construction wins over a storage or a camp. The value is null when nothing is
	/// building.
	/// </summary>
	public static Building m_buildingUpgrading = null;
    public static UnitEvolution m_evolutionTraining = null;

    private Dictionary<UnitData, int> _availables = new Dictionary<UnitData, int>();
    private List<UnitData> _training = new List<UnitData>();

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
	
	void FixedUpdate()
	{
		if(!PathManager.IsInitialized)
		{
			return;		
		}

        // Both collections are rebuilt from scratch each tick. _availables maps a unit type to the
        // population its camp can still fill, and _training lists unit types whose in-progress
        // unit has already been credited to a squad.
        _availables.Clear();
        _training.Clear();

        m_buildingUpgrading = null;

		for(int i = 0 ; i < Session.UserCurrent.m_camps.Count ; ++i)
		{
			Camp camp = Session.UserCurrent.m_camps[i];
			camp.UpdateTime();			
			if(camp.InConstruction)
			{
				m_buildingUpgrading = camp;
			}          
        }

        if(Session.UserCurrent.m_storages != null)
        {
            for (int i = 0; i < Session.UserCurrent.m_storages.Count; ++i)
            {
                Storage storage = Session.UserCurrent.m_storages[i];
                storage.UpdateTime();
                if (storage.InConstruction)
                {
                    m_buildingUpgrading = storage;
                }
            }
        }

        if(Session.UserCurrent.m_mines != null)
        {
            for (int i = 0; i < Session.UserCurrent.m_mines.Count; ++i)
            {
                Mine mine = Session.UserCurrent.m_mines[i];
                mine.UpdateTime();
                if (mine.InConstruction)
                {
                    m_buildingUpgrading = mine;
                }
            }
        }

        for (int i = 0; i < Session.UserCurrent.UnitRoster.Stocks.Count; ++i)
        {
            UnitStock unit = Session.UserCurrent.UnitRoster.Stocks[i];

            Camp camp = null;
            for (int j = 0; j < Session.UserCurrent.m_camps.Count; ++j)
            {
                Camp c = Session.UserCurrent.m_camps[j];
                if(c.Data.m_unit == unit.UnitData)
                {
                    camp = c;
                    break;
                }
            }

            if(camp != null)
            {
                // Available population is the camp's maximum population minus the units of that
                // type already in the active army. For example, a maximum of 10 with 6 in the army
                // leaves 4.
                _availables.Add(unit.UnitData, camp.EvolutionCurrent.m_maxPopulation - Session.UserCurrent.ActiveArmy.NumberOfUnit(unit.UnitData.m_nameKey));
            }            
        }
        
		UnitEvolutionsContainer.UpdateTime();
		m_evolutionTraining = UnitEvolutionsContainer.GetUpgradingEvolution();
        
		List<Squad> squads = Session.UserCurrent.ActiveArmy.m_squads;
        // Squads are sorted by index so that free population and the in-production unit go to
        // lower-indexed squads first, and so that the cumulative sums below read squads already
        // updated this tick.
        squads.Sort((p_squadA, p_squadB) => p_squadA.m_index.CompareTo(p_squadB.m_index));

		for(int i = 0 ; i < squads.Count ; ++i)
		{
			Squad squad = squads[i];
			
			Camp camp = null;
			for(int j = 0; j < Session.UserCurrent.m_camps.Count; ++j)
			{
				Camp c = Session.UserCurrent.m_camps[j];
				if(c.Data.m_unit == squad.UnitType)
				{
					camp = c;
					break;
				}
			}
			if(camp != null)
			{
				float timeRate = camp.EvolutionCurrent.m_productionRate;
                int unitOnPlace = 0;

                if (_availables.ContainsKey(squad.UnitType))
                {
                    unitOnPlace = _availables[squad.UnitType];
                }

                // A squad is filled up to its capacity with what remains available. For example,
                // capacity 5, 2 current units and 4 available give min(5, 6) = 5, which adds 3 and
                // leaves 1 for the next squad of that type.
                int unitToProduce = Mathf.Min(Squad.MaxNumberOfUnit(squad.m_hero, squad.UnitType), squad.m_units.Count + unitOnPlace);
                int addedUnits = unitToProduce - squad.m_units.Count;

                _availables[squad.UnitType] = unitOnPlace - addedUnits;

                // Times are counted in production-rate steps. With a rate of 10, 5 units to
                // produce and 2 present, m_timeMax is 50 and m_time is 20.
                squad.m_timeMax = timeRate * unitToProduce;
				squad.m_time = timeRate * squad.m_units.Count;

                // Only the first unfinished squad of each unit type gets partial credit for the
                // unit in production. For example, a rate of 10 with 4 seconds left adds 6, so 20
                // becomes 26.
                if (squad.m_time < squad.m_timeMax && !_training.Contains(squad.UnitType))
                {
                    UnitStock stock = camp.Stock;
                    if (stock != null && stock.UnitInProduction)
                    {
                        squad.m_time += timeRate - stock.TrainingTimeLeft;
                        _training.Add(squad.UnitType);
                    }
                }

                squad.m_timeCumulated = squad.m_time;
                squad.m_timeMaxCumulated = squad.m_timeMax;

                // The cumulative times add those of every lower-indexed squad of the same unit
                // type, so a later squad's remaining countdown includes the earlier squads' queue.
                for (int j = 0 ; j < squads.Count ; ++j)
                {
                    Squad s = squads[j];
                    if(s.UnitType == squad.UnitType && s.m_index < squad.m_index)
                    {
                        squad.m_timeCumulated += s.m_time;
                        squad.m_timeMaxCumulated += s.m_timeMax;
                    }
                }
			}
		}
	}
    
}
