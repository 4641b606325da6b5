/*
 * Models a unit camp building. The constructor looks up the camp data by name key and sets the
 * level and upgrade time, and UpdateLevel picks the current and next evolutions from that data.
 * Each UpdateTime tick starts training while the stock is below the current maximum population and
 * ends training once its time runs out. A failed acceleration reply cancels the build.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;
using EVDENIX;

public class Camp : Building
{
    public Camp(string p_nameKey, int p_level, int p_upgradeAvailableTimestamp)
    {
        _data = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_nameKey == p_nameKey);
        SetState(p_level, p_upgradeAvailableTimestamp);
    }

    public CampData Data
    {
        get
        {
            return (CampData)_data;
        }
    }

    public new CampEvolution EvolutionCurrent
    {
        get
        {
            return (CampEvolution)_evolutionCurrent;
        }
    }

    public new CampEvolution EvolutionNext
    {
        get
        {
            return (CampEvolution)_evolutionNext;
        }
    }

    public UnitStock Stock
    {
        get
        {
            return Roster.GetStock(_data.m_unit);
        }
    }

    protected override void UpdateLevel(int p_level)
    {
        // Relies on m_evolutions being sorted by level, as CampDataBase.ParseData does, so the
        // first level above p_level is the next one. For example, levels 1, 2, 3 with p_level 2
        // give current 2 and next 3, while p_level 3 gives no next.
        _evolutionCurrent = Data.m_evolutions.Find(u => u.m_upgrade.m_level == p_level);
        _evolutionNext = Data.m_evolutions.Find(u => u.m_upgrade.m_level > p_level);
    }

    protected override BuildingUpgradeEndEvent CreateUpgradeEvent()
    {
        bool animate = true;
        // A next upgrade with zero duration produces a non-animated upgrade event.
        if (_evolutionNext != null && _evolutionNext.m_upgrade.m_duration == 0)
        {
            animate = false;
        }

        return new CampUpgradeEvent(this, animate);
    }

    public override string GetNameKey()
    {
        return Data.m_nameKey;
    }

    public override string GetName()
    {
        return LanguageManager.GetStringForKey(GetNameKey());
    }

    public override void BatchAccelerateRequest()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("name_key", Data.m_nameKey);
        dic.Add("level", EvolutionNext.m_upgrade.m_level);
        RequestManager.BatchEvent("camps_accelerate", dic, BuyHandler);
        // No BatchSend here, so these events stay queued until a send.
        RequestManager.BatchEvent("user_money_get");
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if(!p_success)
        {
            CancelBuild();
        }
    }

    public void RefillCamp()
    {
        UnitStock stock = Roster.GetStock(Data.m_unit);
        if (stock != null)
        {
            // For example, a max of 10 with 7 in stock gives 3. With a training in progress the
            // refill drops to 2, and that training is ended before the refill.
            int refill = EvolutionCurrent.m_maxPopulation - stock.Number;
            if (stock.TrainingTimeLeft > 0)
            {
                refill--;
                stock.TrainingEnd();
            }
            Session.UserCurrent.UnitRoster.RefillStock(stock.UnitData, refill);
            DeploymentSystem.RefillRoster(stock.UnitData, refill);
        }
    }

    public override void UpdateTime()
    {
        base.UpdateTime();

        UnitStock stock = Stock;
        if (stock != null && EvolutionCurrent != null)
        {
            if (!stock.UnitInProduction && stock.Number < EvolutionCurrent.m_maxPopulation)
            {
                stock.TrainingBegin(((CampEvolution)_evolutionCurrent).m_productionRate);
            }

            if (stock.UnitInProduction && stock.TrainingTimeLeft <= 0d)
            {
                stock.TrainingEnd();
            }
        }
    }
}
