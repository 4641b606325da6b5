/*
 * Holds the build price of each unit, parsed from a content payload, and answers price lookups
 * through a static accessor. The constructor registers the most recently built instance as the
 * singleton that PriceForUnit reads.
 */
using EVDENIX;
using System.Collections;
using System.Collections.Generic;

public class UnitPrice
{
    public string m_unitName;
    public Price m_price;

    public UnitPrice(string p_unitName, Price p_price)
    {
        m_unitName = p_unitName;
        m_price = p_price;
    }
}

public class UnitContent : ContentRevision
{
    private static UnitContent _instance = null;

    public static UnitContent Instance{ get {return _instance;} }

    List<UnitPrice> _unitPrices = new List<UnitPrice>();

    public UnitContent()
    {
        _instance = this;
    }

    /// <summary>
    /// Replaces the price list only when the payload has a non-empty data list. An empty or missing
    /// list keeps the previous prices and skips base.ParseData. Each entry needs name_key and
    /// build_cost.
    /// </summary>
    public override void ParseData(IDictionary p_data, bool p_saveJson)
    {
        if (p_data.Contains("data"))
        {
            IList unitPriceList = p_data["data"] as IList;
            if (unitPriceList.Count > 0)
            {
                base.ParseData(p_data, p_saveJson);
                _unitPrices.Clear();
                for (int i = 0; i < unitPriceList.Count; ++i)
                {
                    IDictionary unitPriceInfo = unitPriceList[i] as IDictionary;

                    string nameKey = unitPriceInfo["name_key"].ToString();
                    Price price = new Price(unitPriceInfo["build_cost"] as IDictionary);
                    UnitPrice unitPrice = new UnitPrice(nameKey, price);

                    _unitPrices.Add(unitPrice);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new empty Price when no instance exists or the key is unknown. If a name appears
    /// twice, Find returns the first entry.
    /// </summary>
    public static Price PriceForUnit(string p_nameKey)
    {
        Price ret = new Price();
        if (_instance != null)
        {
            UnitPrice unitPrice = _instance._unitPrices.Find(u => u.m_unitName == p_nameKey);
            if (unitPrice != null)
            {
                ret = unitPrice.m_price;
            }
        }
        return ret;
    }
}
