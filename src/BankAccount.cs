using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The user's money per currency. The maximum of a currency is the current total capacity of the
/// user's storages for it. Changes publish a BankUpdateEvent for the currency, unless told not to.
/// </summary>
public class BankAccount
{
    private Dictionary<CurrencyType, int> _money = new Dictionary<CurrencyType, int>();

    /// <summary>
    /// True when the current user can pay the whole price.
    /// </summary>
    public static bool Bankable(Price p_price)
    {
        return Session.UserCurrent.Bank.Has(p_price);
    }

    public static bool Bankable(Money p_money)
    {
        return Session.UserCurrent.Bank.Has(p_money);
    }

    public int Get(CurrencyType p_currency)
    {
        int value = 0;
        _money.TryGetValue(p_currency, out value);
        return value;
    }

    /// <summary>
    /// Read from the storages each time, so a finished storage upgrade counts at once. 0 for a
    /// currency without storage, such as Premium.
    /// </summary>
    public int GetMax(CurrencyType p_currency)
    {
        int max = 0;
        List<Storage> storages = Session.UserCurrent.m_storages;
        for (int i = 0; i < storages.Count; ++i)
        {
            Storage storage = storages[i];
            if (storage.Currency == p_currency && storage.EvolutionCurrent != null)
            {
                max += storage.EvolutionCurrent.StorageCapacity;
            }
        }
        return max;
    }

    public bool IsFull(CurrencyType p_currency)
    {
        return Get(p_currency) >= GetMax(p_currency);
    }

    public bool Has(CurrencyType p_currency, int p_value)
    {
        return Get(p_currency) >= p_value;
    }

    public bool Has(Money p_money)
    {
        return Has(p_money.m_currency, p_money.m_value);
    }

    public bool Has(Price p_price)
    {
        if (p_price != null)
        {
            for (int i = 0; i < p_price.m_values.Count; ++i)
            {
                if (!Has(p_price.m_values[i]))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public void Set(CurrencyType p_currency, int p_value, bool p_notify)
    {
        _money[p_currency] = p_value;
        if (p_notify)
        {
            NotificationSystem.Publish(new BankUpdateEvent(p_currency));
        }
    }

    /// <summary>
    /// Reads the server's money object ({"Premium": 12, "Freemium1": 300, ...}). Only currencies
    /// whose amount really changes are published.
    /// </summary>
    public void Set(IDictionary p_money)
    {
        if (p_money != null)
        {
            foreach (CurrencyType currency in System.Enum.GetValues(typeof(CurrencyType)))
            {
                string key = currency.ToString();
                if (p_money.Contains(key) && p_money[key] != null)
                {
                    int value = int.Parse(p_money[key].ToString());
                    bool changed = !_money.ContainsKey(currency) || _money[currency] != value;
                    Set(currency, value, changed);
                }
            }
        }
    }

    public void Add(CurrencyType p_currency, int p_value, bool p_notify)
    {
        Set(p_currency, Get(p_currency) + p_value, p_notify);
    }

    public void Add(Price p_price)
    {
        if (p_price != null)
        {
            for (int i = 0; i < p_price.m_values.Count; ++i)
            {
                Money money = p_price.m_values[i];
                Add(money.m_currency, money.m_value, true);
            }
        }
    }

    /// <summary>
    /// Never goes below zero; the server's answer brings back the exact amount.
    /// </summary>
    public void Sub(CurrencyType p_currency, int p_value)
    {
        Set(p_currency, Mathf.Max(0, Get(p_currency) - p_value), true);
    }

    public void Sub(Price p_price)
    {
        if (p_price != null)
        {
            for (int i = 0; i < p_price.m_values.Count; ++i)
            {
                Money money = p_price.m_values[i];
                Sub(money.m_currency, money.m_value);
            }
        }
    }

    /// <summary>
    /// Called when the user's storages of a currency changed: tells the displays that its maximum
    /// moved.
    /// </summary>
    public void UpdateMax(CurrencyType p_currency)
    {
        NotificationSystem.Publish(new BankUpdateEvent(p_currency));
    }
}
