/*
 * Models one resource mine, either the user's own or an outpost's, on top of the shared building
 * logic. The stored amount is never ticked. UpdateProduction works it out from the seconds since
 * the last-harvest timestamp, the current level's hourly rate and the local storage cap. Harvest
 * moves what the bank can hold, moves the timestamp back so the remainder survives, and queues
 * server requests that report failures to HarvestHandler. Upgrades move the timestamp to match the
 * new rate.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using EVDENIX.Unity;using System.Linq;


using System.Security.Cryptography;

using DG.Tweening;

/// <summary>
/// Extends Building for Mine
/// </summary>
public class Mine : Building
{

    public Mine(CurrencyType p_currency, int p_index, int p_level, int p_nextLevelAt, int p_lastHarvest, string p_outpostName = null)
    {
        _index = p_index;
        // data
        _data = Session.Data.m_minesData.Find(o => o.m_currency == p_currency);

        // Level state is applied before the production recompute below, which reads the current
        // evolution.
        SetState(p_level, p_nextLevelAt);
        // user data
        this.m_type = p_currency;
        _lastHarvest = p_lastHarvest;

        _outpostName = p_outpostName;
        // Only outpost mines recompute their stored amount on creation.
        if (!string.IsNullOrEmpty(_outpostName))
        {
            UpdateProduction();
        }
    }

    /// <summary>
    /// Is this building's data fully initialized?
    /// </summary>
    public bool Initialized
    {
        get;
        set;
    }

    public int Index { get { return _index; } }
    int _index;

    public new MineData Data
    {
        get
        {
            return (MineData)_data;
        }
    }

    public CurrencyType m_type;

    public int ResourceQuantity { get { return _resourceQuantity; } }
    private int _resourceQuantity;

    /// <summary>
    /// A negative value stops UpdateProduction from producing.
    /// </summary>
    private int _lastHarvest = 0;

    public new MineEvolution EvolutionCurrent { get { return (MineEvolution)_evolutionCurrent; } }

    public new MineEvolution EvolutionNext { get { return (MineEvolution)_evolutionNext; } }

    /// <summary>
    /// Null marks the user's own mine; a name sends harvests to the league request.
    /// </summary>
    private string _outpostName = null;

    /// <summary>
    /// Update the building's data with a new level
    /// </summary>
    /// <param name="p_level">The new level</param>
    protected override void UpdateLevel(int p_level)
    {
        // List.Find gives null if this level has no entry.
        _evolutionCurrent = Data.m_evolutions.Find(delegate (MineEvolution u) { return u.m_upgrade.m_level == p_level; });
        // First entry in list order with a higher level; it is the next level only if the list is
        // sorted ascending, and it is null at the top level.
        _evolutionNext = Data.m_evolutions.Find(delegate (MineEvolution u) { return u.m_upgrade.m_level > p_level; });
    }

    /// <summary>
    /// Create upgrade end event
    /// </summary>
    protected override BuildingUpgradeEndEvent CreateUpgradeEvent()
    {
        UpdateMineLastHarvest();
        return new MineUpgradeEvent(m_type, _index);
    }

    /// <summary>
    /// Create upgrade begin event
    /// </summary>
    public override BuildingUpgradeBeginEvent CreateUpgradeBeginEvent()
    {
        return new MineBeginUpgradeEvent(m_type, _index);
    }

    /// <summary>
    /// Updates the mine's harvest time based on its previous production rate and its harvest count at previous upgrade.
    /// </summary>
    void UpdateMineLastHarvest()
    {
        // Level 1 has no lower level to take a previous rate from.
        if (_evolutionCurrent.m_upgrade.m_level > 1)
        {
            var previousMineEvolutionData = Data.m_evolutions.Find(delegate (MineEvolution u) { return u.m_upgrade.m_level == _evolutionCurrent.m_upgrade.m_level - 1; });

            var timeSinceLastHarvest = Utils.Timestamp(true) - _lastHarvest;
            var productionSinceLastHarvest = (int)(timeSinceLastHarvest * previousMineEvolutionData.m_productionRate * Utils.HOUR);
            // Utils.HOUR cancels out, so elapsed time is scaled by previous rate over current
            // rate: 3600 s at 100, then 200, gives 1800 s, which keeps the 100 units already made.
            var hourSinceLastHarvest = (int)(productionSinceLastHarvest / (((MineEvolution)_evolutionCurrent).m_productionRate * Utils.HOUR));

            _lastHarvest = Utils.Timestamp(true) - hourSinceLastHarvest;
        }
    }

    public override void BatchAccelerateRequest()
    {
        var fields = new Dictionary<string, object>();
        fields.Add("level", EvolutionNext.m_upgrade.m_level);
        fields.Add("index", this.Index);
        fields.Add("resource_type", this.m_type);
        // BuyHandler cancels the build if acceleration fails; the money fetch after it has no
        // callback.
        RequestManager.BatchEvent("mines_accelerate", fields, BuyHandler);
        RequestManager.BatchEvent("user_money_get", null, null);
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            CancelBuild();
        }
    }

    #region Name

    public override string GetNameKey()
    {
        // Enum ToString gives the member name, which is lowercased after the "mine." prefix.
        return "mine." + m_type.ToString().ToLower();
    }

    public override string GetName()
    {
        return LanguageManager.GetStringForKey(GetNameKey());
    }

    #endregion Name

    #region Harvest

    public int LastHarvest { get { return _lastHarvest; } }

    /// <summary>
    /// Checks if the mine can harvest resources.
    /// </summary>
    public bool AvailableHarvest { get { return EvolutionCurrent != null && _resourceQuantity > EvolutionCurrent.m_productionRate * Session.Data.m_minCoefProdToHarvest && Session.UserCurrent.TutoState == TutorialState.Done; } }

    /// <summary>
    /// Checks if the mine can harvest resources AND if the user isn't full on that resource AND finally if the user is on the opened map.	
    /// </summary>
    public bool CanHarvest
    {
        get
        {
            var bank = Session.UserCurrent.Bank.Get(m_type);
            var max = Session.UserCurrent.Bank.GetMax(m_type);
            // Also needs bank room strictly below max, and either active editing or the world map
            // on screen.
            var can = AvailableHarvest && bank < max && (Session.State == UserState.EditingActive || OpenWorldmap.WorldmapDisplayed);
            return can;
        }
    }

    /// <summary>
    /// Harvest resources into user energy.
    /// </summary>
    public int Harvest()
    {

        // Takes only what fits: 300 stored with 800 of 1000 banked harvests 200 and leaves 100.
        var harvestedAmount = Mathf.Min(_resourceQuantity, Session.UserCurrent.Bank.GetMax(m_type) - Session.UserCurrent.Bank.Get(m_type));

        // User's bank
        Session.UserCurrent.Bank.Add(this.m_type, harvestedAmount, false);

        _resourceQuantity = Mathf.Max(0, _resourceQuantity - harvestedAmount);
        // Moves the timestamp back so UpdateProduction gets the same remainder: 100 left at 200
        // per hour sets it 1800 s back, and 1800 × 200 / 3600 = 100.
        _lastHarvest = Utils.Timestamp(true) - (int)(_resourceQuantity * 3600f / EvolutionCurrent.m_productionRate);

        // Check if it is a league mine
        if (_outpostName == null)
        {                       // User's Mines
            var fields = new Dictionary<string, object>();
            fields.Add("index", this.Index);
            fields.Add("resource_type", this.m_type);
            RequestManager.BatchEvent("mines_harvest", fields, HarvestHandler);
        }
        else
        {                   // Outpost
            var fields = new Dictionary<string, object>()
            {
                {"outpost_name_key", _outpostName}
            };
            RequestManager.BatchEvent("mines_league_harvest", fields, HarvestHandler);
        }

        // The money fetch shares HarvestHandler, so its failure codes are handled the same way.
        RequestManager.BatchEvent("user_money_get", null, HarvestHandler);

        // Returns at once; bank and mine values were already changed locally before any reply.
        RequestManager.BatchSend();

        return harvestedAmount;
    }

    public bool UpdateProduction()
    {
        bool firstHarvest = false;
        // Skipped when the timestamp is negative or storage is already full.
        if (_lastHarvest >= 0 && _resourceQuantity < EvolutionCurrent.m_storageLocal)
        {

            var timeSinceLastHarvest = Utils.Timestamp(true) - _lastHarvest;
            // 5400 s at 200 per hour gives 300, truncated to an int.
            var productionSinceLastHarvest = (int)(timeSinceLastHarvest * EvolutionCurrent.m_productionRate / 3600f);

            // A future timestamp gives zero, and the amount is capped at local storage.
            productionSinceLastHarvest = Mathf.Clamp(productionSinceLastHarvest, 0, EvolutionCurrent.m_storageLocal);

            // True only when this recompute crosses the threshold of rate × coefficient: with rate
            // 200 and coefficient 0.5, going from 80 to 120 returns true.
            firstHarvest = _resourceQuantity < EvolutionCurrent.m_productionRate * Session.Data.m_minCoefProdToHarvest && productionSinceLastHarvest >= EvolutionCurrent.m_productionRate * Session.Data.m_minCoefProdToHarvest;

            // Replaced, not added to, because it comes from the full elapsed time.
            _resourceQuantity = productionSinceLastHarvest;

        }

        return firstHarvest;


    }

    public void HarvestHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            int code = -1;
            if (p_values.Contains("code"))
            {
                // A missing code stays -1; int.Parse throws on a non-integer value.
                code = int.Parse(p_values["code"].ToString());
            }

            // Only code 417 is acted on, by calling Session.SyncLeague.
            if (code == 417)
            {
                Session.SyncLeague(null);
            }
        }
    }





    #endregion Harvest
}
