/*
 * Storage buildings, one per currency and index. `StorageEvolution` reads a storage capacity and
 * currency from a data dictionary on top of the base evolution fields. `StorageData` holds one
 * currency's evolution list. `Storage` finds that data by currency and picks its current and next
 * evolution by level. `Storage` also queues server requests to accelerate an upgrade, and cancels
 * the build when the server reports failure.
 */
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;

/// <summary>
/// Upgrade-end event that also carries the storage's currency and index, so listeners can tell
/// which storage finished.
/// </summary>
public class StorageUpgradeEvent : BuildingUpgradeEndEvent {
    public int m_index;
    public CurrencyType m_currencyType;

    public StorageUpgradeEvent(CurrencyType p_currencyType, int p_index) : base() {
        m_index = p_index;
        m_currencyType = p_currencyType;
    }
}

[System.Serializable]
public class StorageEvolution : BuildingEvolution {
    [SerializeField]
    private int _storageCapacity;
    [SerializeField]
    private CurrencyType _currency;

    public StorageEvolution(IDictionary p_dictionary):base(p_dictionary)
    {
        // `int.Parse` throws on a non-integer capacity, and `Enum.Parse` throws on a resource type
        // that names no `CurrencyType` member, case-sensitively.
        _storageCapacity = int.Parse(p_dictionary["storage_capacity"].ToString());
        _currency = (CurrencyType)System.Enum.Parse(typeof(CurrencyType), p_dictionary["resource_type"].ToString());
    }

    public CurrencyType Currency {
        get {
            return _currency;
        }
    }

    public int StorageCapacity {
        get {
            return _storageCapacity;
        }
    }
}

[System.Serializable]
public class StorageData : BuildingData {
    public CurrencyType m_currency;
    public List<StorageEvolution> m_evolutions = new List<StorageEvolution>();
}

public class Storage : Building {

    private CurrencyType _currencyType;
    private int _index;

    public Storage(CurrencyType p_currencyType, int p_index, int p_level, int p_upgradeAvailableTimestamp){
        
        _currencyType = p_currencyType;
        _index = p_index;
        
        // `Find` returns the first storage data for this currency, or null when none matches.
        _data = Session.Data.m_storagesData.Find(s => s.m_currency == p_currencyType);
        
        SetState(p_level, p_upgradeAvailableTimestamp);
    }

    public CurrencyType Currency {
        get {
            return _currencyType;
        }
    }

    public int Index {
        get {
            return _index;
        }
    }

    public StorageData Data {
        get {
            return (StorageData)_data;
        }
    }

    public StorageEvolution EvolutionCurrent {
        get {
            return (StorageEvolution)_evolutionCurrent;
        }
    }

    public StorageEvolution EvolutionNext {
        get {
            return (StorageEvolution)_evolutionNext;
        }
    }

    protected override void UpdateLevel(int p_level) {
        // The current evolution is the exact level match. The next one is the first entry in list
        // order with a higher level, so the list must be in ascending level order. For example,
        // with levels 1, 2, 3 and level 2, the next is 3, and at level 3 the next is null.
        _evolutionCurrent = Data.m_evolutions.Find(u => u.m_upgrade.m_level == p_level);
        _evolutionNext = Data.m_evolutions.Find(u => u.m_upgrade.m_level > p_level);
    }

    protected override BuildingUpgradeEndEvent CreateUpgradeEvent() {
        return new StorageUpgradeEvent(Currency, Index);
    }

    public override void BatchAccelerateRequest()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // The request names the target level, the index and the currency, then a money refresh is
        // queued behind it.
        parameters.Add("level", EvolutionNext.m_upgrade.m_level);
        parameters.Add("index", Index);
        parameters.Add("resource_type", Currency);
        RequestManager.BatchEvent("storages_accelerate", parameters, BuyHandler);
        RequestManager.BatchEvent ("user_money_get");
    }
    
    public void BuyHandler(System.Collections.IDictionary p_values, bool p_success) {
        // A failed server response undoes the local acceleration through `CancelBuild`.
        if (!p_success) {
            CancelBuild();
        }
    }
    
    public override string GetNameKey() {
        // The key is `storage.` followed by the currency name in lower case.
        return "storage." + Currency.ToString().ToLower();
    }

    public override string GetName() {
        return LanguageManager.GetStringForKey(GetNameKey());
    }
}
