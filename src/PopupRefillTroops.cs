/*
 * Popup that confirms an instant troop refill, paid in premium at the price its
 * `RefillTroopButton` shows. `Update` closes it as soon as the button reports that no refill is
 * possible. `OnBuy` finishes or restocks every missing unit, refills the active army, and only
 * when something was missing charges the premium and sends the analytics and army-update requests
 * in one batch.
 */
using System.Collections.Generic;
using EVDENIX.Unity;
using UnityEngine;

public class BuyRefillEvent {
    public UnitData m_unit;
    public double m_time;
    public int m_premium;

    public BuyRefillEvent(double p_time, UnitData p_unit, int p_premium) {
        m_time = p_time;
        m_unit = p_unit;
        m_premium = p_premium;
    }
}

public class PopupRefillTroops : MonoBehaviour {

    public RefillTroopButton m_button;

    private bool _requestOngoing;

    void Update () {
        // `m_button` must be assigned, as it is read every frame.
        if (!m_button.CanRefill) {
            PopupSystem.ClosePopup(true);
        }
    }

    public void OnBuy()
    {
        UnitData data = null;
        // `data` is filled by the out parameter. Only the time and unit go into the published
        // event.
        double time = FillSquadSystem.GetTimeToRefillSquads(out data);

        NotificationSystem.Publish(new BuyRefillEvent(time, data, m_button.PremiumForRefill));

        List<Dictionary<string, object>> objects = new List<Dictionary<string, object>>();
        Dictionary<UnitData, int> missing = FillSquadSystem.GetMissingTroopsInActiveArmy();
        foreach (UnitData unitData in missing.Keys) {
            int quantity = missing[unitData];
            if (quantity > 0) {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("quantity", quantity);
                param.Add("unit_name_key", unitData.m_nameKey);
                objects.Add(param);

                UnitStock stock = Roster.GetStock(unitData);
                // A unit already in production is completed by ending its training and counts for
                // one. For example, 3 missing with one in production ends that training and
                // restocks 2.
                if (stock.UnitInProduction) {
                    stock.TrainingEnd();
                    quantity--;
                }
                
                if (quantity > 0)
                {
                    Session.UserCurrent.UnitRoster.RefillStock(unitData, quantity);
                    DeploymentSystem.RefillRoster(unitData, quantity);
                }
            }
        }
        FillSquadSystem.FillActiveArmy();
        // The dirty flag is cleared here and the army is saved through the batched
        // `BatchArmyUpdate` below instead.
        AutoSaveSystem.Dirty = false;
        if (objects.Count > 0) {
            // The charge uses the button's price from its last frame. If nothing was missing, no
            // premium is taken and no request is sent.
            Session.UserCurrent.Bank.Sub(CurrencyType.Premium, m_button.PremiumForRefill);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("units", objects);
            parameters.Add("refill_duration", ((int)time).ToString());
            parameters.Add("refill_price", m_button.PremiumForRefill.ToString());
            RequestManager.BatchEvent("army_refill", parameters);
            AutoSaveSystem.BatchArmyUpdate();
            RequestManager.BatchEvent("user_money_get");
            RequestManager.BatchSend();
        }

        PopupSystem.ClosePopup(true);
    }
}
