/*
 * Shows and sends mine upgrades through the BuyBuildingUpgrade base. GetBuilding returns the mine
 * passed to SetMine while editing is active, and otherwise the current map's outpost mine;
 * UpdateDisplay and SendBuyUpgradeRequest both read the mine from it. Production and storage show
 * current values plus the next level's increase only when buying is possible, and plain current
 * values otherwise. A failed upgrade reply reboots the session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;
using EVDENIX;

public class BuyMinerUpgrade : BuyBuildingUpgrade
{
    Mine _mine;
    public Text m_productionLabel;
    public Text m_production;
    public Image m_productionIcon;
    public Text m_storageLabel;
    public Text m_storage;
    public Image m_storageIcon;

    /// <summary>
    /// Colour applied to the +increase part built by GetIncreaseString.
    /// </summary>
    public Color m_upgradeIncreaseColor;

    public void SetMine(Mine p_mine)
    {
        _mine = p_mine;
        UpdateDisplay();
    }

    protected override Building GetBuilding()
    {
        if (Session.State == UserState.EditingActive)
        {
            return _mine;
        }

        // Outside active editing, the mine comes from the outpost whose map is the session's
        // current map, not from SetMine.
        Outpost outpost = StagesContainer.Outposts.Find(o => o.Data.m_map == Session.MapCurrent);
        return outpost.Mine;
    }

    protected override void SendBuyUpgradeRequest(bool p_completeWithPremium)
    {
        // The request identifies the mine by index and resource type and asks for the next
        // evolution's level.
        Mine mine = GetBuilding() as Mine;
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("level", mine.EvolutionNext.m_upgrade.m_level);
        dic.Add("index", mine.Index);
        dic.Add("resource_type", mine.m_type);

        if (p_completeWithPremium)
        {
            dic.Add("complete_with_premium", true);
        }

        RequestManager.BatchEvent("mines_upgrade", dic, this.BuyHandler);
        // Batched with a money fetch and sent together with it.
        RequestManager.BatchEvent("user_money_get");
        RequestManager.BatchSend();
    }

    private void Start()
    {
        UpdateDisplay();
    }

    protected override bool CanBuy()
    {
        // Buying is only offered in the active editing state, which also decides whether
        // UpdateDisplay shows increases.
        if (Session.State == UserState.EditingActive)
        {
            return true;
        }

        return false;
    }

    protected override void UpdateDisplay()
    {
        Mine mine = GetBuilding() as Mine;
        // Nothing is updated when no mine is available, not even the base display.
        if (mine != null)
        {
            base.UpdateDisplay();

            if (m_storageLabel != null)
            {
                m_storageLabel.text = LanguageManager.GetStringForKey("mine.upgrade.max" + mine.Data.m_currency.ToString().ToLower());
            }

            if (m_productionLabel != null)
            {
                m_productionLabel.text = LanguageManager.GetStringForKey("mine.upgrade." + mine.Data.m_currency.ToString().ToLower());
            }

            if (Session.State == UserState.EditingPassive)
            {
                m_evolutionButtonsContainer.gameObject.SetActive(false);
            }

            MineEvolution evolutionCurrent = mine.EvolutionCurrent;
            MineEvolution evolutionNext = mine.EvolutionNext;

            m_productionIcon.sprite = Money.Icon(mine.m_type);
            m_storageIcon.sprite = SpriteCollection.Get("unlock.building.storage." + mine.Data.m_currency.ToString().ToLower());

            // An increase is shown only when both evolutions exist and buying is possible.
            // Otherwise, if a current evolution exists, its values are shown alone.
            if (evolutionNext != null && evolutionCurrent != null && CanBuy())
            {
                string increaseProduction = GetIncreaseString((int)evolutionCurrent.m_productionRate, (int)evolutionNext.m_productionRate);
                m_production.text = increaseProduction;
                
                string increaseStorage = GetIncreaseString(evolutionCurrent.m_storageLocal, evolutionNext.m_storageLocal);
                m_storage.text = increaseStorage;
            }
            else if (evolutionCurrent != null)
            {
                string production = Utils.GroupNumberSeparated((int)evolutionCurrent.m_productionRate);
                m_production.text = production;
                
                string storage = Utils.GroupNumberSeparated(evolutionCurrent.m_storageLocal);
                m_storage.text = storage;
            }
        }
    }

    /// <summary>
    /// For example, 100 and 150 give the grouped 100 followed by a coloured +50, while equal values
    /// give the grouped previous value only.
    /// </summary>
    private string GetIncreaseString(int _previousValue, int _nextValue)
    {
        string increaseString = Utils.GroupNumberSeparated(_previousValue);
        int increase = _nextValue - _previousValue;

        if (increase != 0)
        {
            increaseString += " " + Utils.GetColorString(m_upgradeIncreaseColor, "+" + Utils.GroupNumberSeparated(_nextValue - _previousValue));
        }

        return increaseString;
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            Session.Reboot(false, false, false);
        }
    }
}
