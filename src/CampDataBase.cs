/*
 * Parses camp data from a JSON list in which each row is one camp level. Rows are grouped by
 * name_key into CampData entries, each row adding a CampEvolution, and every camp's evolutions are
 * then sorted by upgrade level. Upgrade reads a level's number, build cost and build time from a
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using EVDENIX;
using MiniJSON;

[Serializable]
public class Upgrade
{
    //dictionary fields
    public int m_level;
    public Price m_price;
    public int m_duration;

    public Upgrade()
    {
    }

    public Upgrade(IDictionary p_dictionary)
    {
        m_level = int.Parse(p_dictionary["level"].ToString());
        m_price = new Price(p_dictionary["build_cost"] as IDictionary);
        // A missing or null build_time gives a duration of 0, which Camp turns into a non-animated
        // upgrade event.
        if (p_dictionary.Contains("build_time") && p_dictionary["build_time"] != null)
        {
            m_duration = int.Parse(p_dictionary["build_time"].ToString());
        }
        else
        {
            m_duration = 0;
        }
    }
}

[Serializable]
public class CampEvolution : BuildingEvolution
{
    //dictionary fields
    public int m_productionRate;
    public int m_maxPopulation;

    public CampEvolution(IDictionary p_dic)
        : base(p_dic)
    {
        m_maxPopulation = int.Parse(p_dic["max_population"].ToString());
        m_productionRate = int.Parse(p_dic["production_rate"].ToString());
    }
}

[Serializable]
public class CampData : BuildingData
{
    public List<CampEvolution> m_evolutions = new List<CampEvolution>();
}

[Serializable]
public class CampDataBase : UnityEngine.ScriptableObject
{
    public List<CampData> m_unitCamps = new List<CampData>();

    public void ParseData(string p_data)
    {
        // Clears previous entries so parsing again replaces the data.
        m_unitCamps.Clear();
        IList jsonList = Json.Deserialize(p_data) as IList;

        for (var i = 0; i < jsonList.Count; i++)
        {
            IDictionary dictionary = jsonList[i] as IDictionary;

            // Rows without name_key are skipped.
            if (dictionary.Contains("name_key"))
            {
                string campName = dictionary["name_key"] as string;
                CampData campData = m_unitCamps.Find(c => c.m_nameKey == campName);

                // Only the first row of a camp sets its unit from unit_name_key. Find leaves
                // m_unit null when no unit matches.
                if (campData == null)
                {
                    string unitName = dictionary["unit_name_key"] as string;
                    campData = new CampData();
                    campData.m_nameKey = campName;
                    campData.m_unit = Session.AllUnits.Find(u => u.m_nameKey == unitName);

                    m_unitCamps.Add(campData);
                }

                campData.m_evolutions.Add(new CampEvolution(dictionary));
            }
        }

        for (var i = 0; i < m_unitCamps.Count; ++i)
        {
            CampData campData = m_unitCamps[i];
            // Sorting makes the Find in Camp.UpdateLevel for the first higher level return the
            // next level, regardless of row order.
            campData.m_evolutions.Sort((upgradeA, upgradeB) => { return upgradeA.m_upgrade.m_level.CompareTo(upgradeB.m_upgrade.m_level); });
        }
    }
}
