/*
 * Holds an amount per currency as a list of Money entries. A price is built from a dictionary
 * keyed by currency name, from a single amount, or empty. Prices combine through AddPrice,
 * SubPrice and the + operator, and JSON turns the list back into a name-to-int dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Price
{
    public List<Money> m_values = new List<Money>();

    public Price(System.Collections.IDictionary p_dictionary)
    {
        if (p_dictionary != null)
        {
            m_values.Clear();

            // Only the enum values 0 to 3 are read, each under its ToString name as key; absent
            // currencies add no entry, and int.Parse throws on a value that is not an integer.
            for (int i = 0; i <= 3; i++)
            {
                CurrencyType currency = (CurrencyType)i;
                if (p_dictionary.Contains(currency.ToString()))
                {
                    int value = int.Parse(p_dictionary[currency.ToString()].ToString());
                    Money money = new Money(currency, value);
                    m_values.Add(money);
                }
            }
        }
    }

    public Price(CurrencyType p_currency, int p_value)
    {
        m_values.Clear();
        Money m = new Money(p_currency, p_value);
        m_values.Add(m);
    }

    public Price()
    {
    }

    public System.Collections.IDictionary JSON()
    {
        // Adding the same currency twice throws ArgumentException, so the list must keep at most
        // one entry per currency, as AddPrice and SubPrice do.
        System.Collections.IDictionary dictionary = new System.Collections.Generic.Dictionary<string, int>();
        for (int i = 0; i < m_values.Count; ++i)
        {
            Money money = m_values[i];
            dictionary.Add(money.m_currency.ToString(), money.m_value);
        }
        return dictionary;
    }

    public void AddPrice(Price p_price)
    {
        for (int i = 0; i < p_price.m_values.Count; ++i)
        {
            Money priceMoney = p_price.m_values[i];
            // Existing entries are changed in place, and a currency not yet present gets a new
            // Money copy. Example: {Premium 5} plus {Premium 3, Freemium2 10} gives Premium 8 and
            // Freemium2 10.
            Money money = m_values.Find(m => m.m_currency == priceMoney.m_currency);
            if (money == null)
            {
                money = new Money(priceMoney.m_currency, priceMoney.m_value);
                m_values.Add(money);
            }
            else
            {
                money.m_value += priceMoney.m_value;
            }
        }
    }

    public void SubPrice(Price p_price)
    {
        for (int i = 0; i < p_price.m_values.Count; ++i)
        {
            Money priceMoney = p_price.m_values[i];
            Money money = m_values.Find(m => m.m_currency == priceMoney.m_currency);
            if (money == null)
            {
                // A missing currency is added negated, so {Premium 5} minus {Freemium2 10} leaves
                // Freemium2 at -10.
                money = new Money(priceMoney.m_currency, -priceMoney.m_value);
                m_values.Add(money);
            }
            else
            {
                money.m_value -= priceMoney.m_value;
            }
        }
    }

    public int Value(CurrencyType p_currency)
    {
        int value = 0;
        // An absent currency reads as 0, the same as an explicit zero.
        Money m = m_values.Find(money => money.m_currency == p_currency);
        if (m != null)
        {
            value = m.m_value;
        }

        return value;
    }

    public bool HasValue()
    {
        // False for an empty price and for one whose amounts are all zero or negative.
        return m_values.Exists(m => m.m_value > 0);
    }

    public static Price operator +(Price p1, Price p2)
    {
        Price lTotal = new Price();
        // The result lists currencies in enum order and skips any currency found in neither
        // operand.
        foreach (CurrencyType currencyType in System.Enum.GetValues(typeof(CurrencyType)))
        {
            Money lRes1 = p1.m_values.Find(m => m.m_currency == currencyType);
            Money lRes2 = p2.m_values.Find(m => m.m_currency == currencyType);
            if (lRes1 == null && lRes2 == null)
            {
                continue;
            }
            else if (lRes1 == null)
            {
                lTotal.m_values.Add(lRes2);
            }
            else if (lRes2 == null)
            {
                lTotal.m_values.Add(lRes1);
            }
            else
            {
                lTotal.m_values.Add(new Money(currencyType, lRes1.m_value + lRes2.m_value));
            }
        }
        return lTotal;
    }
}
