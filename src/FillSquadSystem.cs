/*
 * Keeps squads topped up and reports how far the active army's troop production is from full. Once
 * paths are initialized, a persistent coroutine refills the active army and every battleplan army
 * every two seconds outside active play, and FillActiveArmy triggers the same refill on demand.
 * The static queries walk the user's camps, cap each camp's unit count by both the active army's
 * limit and the camp's population, and compare stock with that cap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FillSquadSystem : MonoBehaviour
{
    static FillSquadSystem _instance;
    void Awake()
    {
        _instance = this;
        GameObject.DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Polls at each end of frame until PathManager.IsInitialized, so no fill runs before paths
    /// exist.
    /// </summary>
    IEnumerator Start()
    {
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (!PathManager.IsInitialized);

        StartCoroutine(AutoFillSquad());
    }

    IEnumerator AutoFillSquad()
    {
        while (true)
        {
            if (Session.State != UserState.PlayingActive)
            {
                // While the active army is being edited, it is refilled only after
                // DeploymentSystem.Init is set.
                if (Session.State != UserState.EditingActive || DeploymentSystem.Init == true)
                {
                    FillArmy(Session.UserCurrent.ActiveArmy);
                }

                for (int i = 0; i < Session.UserCurrent.m_plans.Count; i++)
                {
                    Battleplan l_battleplan = Session.UserCurrent.m_plans[i];

                    for (int j = 0; j < l_battleplan.m_plans.Count; j++)
                    {
                        Army l_army = l_battleplan.m_plans[j];
                        FillArmy(l_army);
                    }
                }
            }

            yield return new WaitForSeconds(2f);
        }
    }

    public static void FillActiveArmy()
    {
        if (_instance != null)
        {
            _instance.FillArmy(Session.UserCurrent.ActiveArmy);
        }
    }

    void FillArmy(Army p_army)
    {
        if (p_army != null)
        {
            for (int i = 0; i < p_army.m_squads.Count; i++)
            {
                Squad l_squad = p_army.m_squads[i];

                if (l_squad.UnitType != null)
                {
                    int l_numberOfUnits = l_squad.m_units.Count;

                    // True when this army is the one being edited, either the active army in
                    // active editing or the edited plan in passive editing; the value is passed on
                    // to Squad.Fill.
                    bool l_isEditActiveArmy = (p_army == Session.UserCurrent.ActiveArmy && Session.State == UserState.EditingActive) ||
                                              (p_army == Session.PlanEdited && Session.State == UserState.EditingPassive);
                    l_squad.Fill(l_squad.UnitType, p_army, l_isEditActiveArmy);

                    // Only a change in unit count of the active army during active editing marks
                    // the auto-save dirty.
                    if (l_numberOfUnits != l_squad.m_units.Count && p_army == Session.UserCurrent.ActiveArmy && Session.State == UserState.EditingActive)
                    {
                        // Flag the auto-save when squads are refilled automatically
                        AutoSaveSystem.Dirty = true;
                    }
                }
            }
        }
    }

    public static double GetTimeToRefillSquads(out UnitData p_unit)
    {
        float l_maxTime = 0f;
        p_unit = null;

        // Both values are preset here because GetMissingTroopsPercent resets them only when an
        // active army exists.
        GetMissingTroopsPercent(ref l_maxTime, ref p_unit);

        return l_maxTime;
    }

    /// <summary>
    /// Returns current production over full production summed across camps, or 1 when there is no
    /// active army; the ref values receive the largest single-camp gap and its unit.
    /// </summary>
    public static float GetMissingTroopsPercent(ref float p_maxTime, ref UnitData p_unit)
    {
        float l_missingPercent = 1f;

        if (Session.UserCurrent.HasActiveArmy)
        {
            p_maxTime = 0f;
            p_unit = null;

            float l_wholeArmyProd = 0f;
            float l_currentArmyProd = 0f;

            for (int i = 0; i < Session.UserCurrent.m_camps.Count; ++i)
            {
                Camp l_camp = Session.UserCurrent.m_camps[i];

                float l_prodTime = l_camp.EvolutionCurrent.m_productionRate;
                int l_maxNumber = Mathf.Min(Session.UserCurrent.ActiveArmy.MaxNumberOfUnit(l_camp.Data.m_unit), l_camp.EvolutionCurrent.m_maxPopulation);

                // The rate is treated as time per unit, so a rate of 10 and a cap of 5 give 50 for
                // a full camp.
                float l_prodTmp = l_prodTime * l_maxNumber;
                float l_currentProdTmp = l_prodTmp;

                UnitStock l_stock = l_camp.Stock;

                // A camp without stock counts as full, adding equal amounts to both totals.
                if (l_stock != null)
                {
                    int l_currentNumber = Mathf.Min(l_stock.Number, l_maxNumber);
                    l_currentProdTmp = l_prodTime * l_currentNumber;

                    if (l_stock.UnitInProduction == true && l_stock.Number < l_maxNumber)
                    {
                        // Adds the part of the unit in production that is already trained. With 3
                        // of 5 in stock and 4 left, current is 30 + 6 = 36 and the gap is 14.
                        l_currentProdTmp += (float)(l_prodTime - l_stock.TrainingTimeLeft);
                    }

                    float l_time = l_prodTmp - l_currentProdTmp;

                    if (l_time > p_maxTime)
                    {
                        p_maxTime = l_time;
                        p_unit = l_stock.UnitData;
                    }
                }

                l_wholeArmyProd += l_prodTmp;
                l_currentArmyProd += l_currentProdTmp;
            }

            l_missingPercent = (l_currentArmyProd / l_wholeArmyProd);
        }

        return l_missingPercent;
    }

    public static Dictionary<UnitData, int> GetMissingTroopsInActiveArmy()
    {
        Dictionary<UnitData, int> l_missingTroops = new Dictionary<UnitData, int>();

        if (Session.UserCurrent.HasActiveArmy)
        {
            for (int i = 0; i < Session.UserCurrent.m_camps.Count; ++i)
            {
                Camp l_camp = Session.UserCurrent.m_camps[i];

                UnitStock l_stock = l_camp.Stock;

                if (l_stock != null)
                {
					int l_maxNumber = Mathf.Min(Session.UserCurrent.ActiveArmy.MaxNumberOfUnit(l_camp.Data.m_unit), l_camp.EvolutionCurrent.m_maxPopulation);
                    int l_currentNumber = Mathf.Min(l_stock.Number, l_maxNumber);

                    // Only camps whose cap is above zero and not yet reached are listed; Add
                    // throws if two camps share a unit.
                    if (l_maxNumber > 0 && l_currentNumber < l_maxNumber)
                    {
                        l_missingTroops.Add(l_camp.Data.m_unit, (l_maxNumber - l_currentNumber));
                    }
                }
            }
        }

        return l_missingTroops;
    }
}
