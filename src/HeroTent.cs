/*
 * Defines the hero tent building: per-level evolution records parsed from dictionaries, the data
 * list that holds them, its buy and upgrade events, and the building itself. The constructor takes
 * its data from the session and hands the level and timestamp to SetState. UpdateLevel picks the
 * current and next evolutions from the data list by level. Acceleration is sent as two batched
 * requests, and a failed accelerate response cancels the build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;


// Evolution datas
[Serializable]
public class HeroTentEvolution : BuildingEvolution
{
    // Constructor
    public HeroTentEvolution(IDictionary p_dictionary)
    {
        m_upgrade = new Upgrade();
        // Parsing the ToString form accepts level and build_time whether they arrive as numbers or
        // as strings.
        m_upgrade.m_level = int.Parse(p_dictionary["level"].ToString());
        m_upgrade.m_price = new Price(p_dictionary["build_cost"] as IDictionary);
        m_upgrade.m_duration = int.Parse(p_dictionary["build_time"].ToString());
    }
}

// Building event
public class HeroTentBuyEvent
{
}

public class HeroTentUpgradeEvent : BuildingUpgradeEndEvent
{
}

// Hero tent datas
[Serializable]
public class HeroTentData : BuildingData
{
    public List<HeroTentEvolution> m_evolutions = new List<HeroTentEvolution>();
}

public class HeroTent : Building
{
    // Constructor
    public HeroTent(int p_level, int p_upgradeAvailableTimestamp)
    {
        // Store data
        _data = Session.Data.m_heroTentData;

        // Update state
        SetState(p_level, p_upgradeAvailableTimestamp);
    }

    // Typed datas
    public HeroTentData Data
    {
        get { return (HeroTentData)_data; }
    }

    public HeroTentEvolution EvolutionCurrent
    {
        get { return (HeroTentEvolution)_evolutionCurrent; }
    }

    public HeroTentEvolution EvolutionNext
    {
        get { return (HeroTentEvolution)_evolutionNext; }
    }

    // Level up
    protected override void UpdateLevel(int p_level)
    {
        _evolutionCurrent = Data.m_evolutions.Find(u => u.m_upgrade.m_level == p_level);
        // Find returns the first entry above p_level in list order, so the list is expected sorted
        // by level; with levels 1, 2, 3 and p_level 2 this gives current 2 and next 3, while
        // p_level 3 leaves next null.
        _evolutionNext = Data.m_evolutions.Find(u => u.m_upgrade.m_level > p_level);
    }

    protected override BuildingUpgradeEndEvent CreateUpgradeEvent()
    {
        return new HeroTentUpgradeEvent();
    }

    public override void BatchAccelerateRequest()
    {
		Dictionary<string, object> parameters = new Dictionary<string, object>();

		// The request names the level being built, taken from the next evolution.
		parameters.Add("level", EvolutionNext.m_upgrade.m_level);

        RequestManager.BatchEvent("hero_tent_accelerate", parameters, BuyHandler);
        // A second batched call fetches the user's money; its response is ignored.
        RequestManager.BatchEvent("user_money_get", null, EmptyHandler);
    }

    public void EmptyHandler(IDictionary p_values, bool p_success)
    {
    }

	public void BuyHandler(IDictionary p_values, bool p_success)
	{
		// On server failure the building is returned to its earlier state.
		if (!p_success)
		{
			// Upgrage failed server side, revert to a previous building state
			CancelBuild();
		}
	}

    public override string GetNameKey()
    {
        return "camp.trainingground.title";
    }
    
    public override string GetName()
    {
        return LanguageManager.GetStringForKey(GetNameKey());
    }
}
