/*
 * Handles display and interaction for one mine slot, identified by a currency type and an index.
 * The slot is bound to the matching Mine in the current user's list. Each frame it shows or
 * removes a harvest button depending on whether harvest is available. Tapping either harvests or
 * opens the upgrade popup. Filtered events from the notification system refresh only the slot they
 * concern.
 */
using UnityEngine;
using System.Collections.Generic;
public class MineDisplay : ResourceBuildingDisplay {

	#region Variables

    public Vector3 m_harvestButtonPosition;

    /// <summary>
    /// This is the user's mine matching this slot's currency and index. It is null until
    /// UpdateBuilding finds one.
    /// </summary>
    private Mine _mine;

    /// <summary>
    /// The button is created lazily and destroyed once harvest becomes unavailable.
    /// </summary>
    private HarvestButtonDisplay m_harvestButton;

	#endregion

	#region Private methods

    /// <summary>
    /// Can add a new mine if you have the required mines of the player making a new one.
    /// </summary>
    protected override bool CanBuy()
    {
        // Buying requires owning at least as many mines of this currency as the slot index. For
        // example, index 2 needs two existing mines of that currency.
        List<Mine> mines = Session.UserCurrent.m_mines.FindAll(delegate(Mine s) { return s.m_type == m_currencyType; });
        return mines.Count >= (int)m_index && base.CanBuy();
    }


    protected override string GetBuildingType()
    {
        return "mine";
    }

    protected override string GetAnimationUpgradeName()
    {
        string animation = string.Empty;
        if (_mine != null)
        {
            // The name is built as name key, currency and index, such as "key_Gold_1". It is empty
            // while no mine is bound.
            animation = _mine.Data.m_nameKey + "_" + m_currencyType + "_" + (int)m_index;
        }
        return animation;
    }

    protected override Price GetBuildingPrice()
    {
        Price price = null;
        
        MineData mineData = Session.Data.m_minesData.Find(delegate(MineData m) { return m.m_currency == m_currencyType; });
        if (mineData != null)
        {
            // The buy price is the upgrade price of the first evolution of the mine data for this
            // currency. It is null when no data matches.
            price = mineData.m_evolutions[0].m_upgrade.m_price;
        }

        return price;
    }

    protected override string GetBuyRequestKey()
    {
        return "mines_buy";
    }


    protected override void CreateNewBuilding()
    {
        // The mine is added to the user's list before the base call, so it already exists when
        // base logic runs.
        Mine mine = new Mine(m_currencyType, m_index, 1, -1, -1, null);
        Session.UserCurrent.m_mines.Add(mine);
        base.CreateNewBuilding();
    }

    protected override void UpdateBuilding()
    {
        // The match uses the data's currency and the index, and the first match wins. The result
        // becomes the shared building used by the base class.
        _mine = Session.UserCurrent.m_mines.Find(delegate(Mine m) { return m.Data.m_currency == m_currencyType && m.Index == m_index; });
        if (_mine != null && !_mine.Initialized)
        {
            _mine.Initialized = true;
        }
        _building = _mine;
    }

    public void HandleEvent(BankUpdateEvent p_event)
    {
        UpdateHarvestButton();
    }

    public void HandleEvent(MineUpgradeEvent p_event)
    {
        // Upgrade, begin-upgrade and camp-generate events are ignored unless their index and
        // currency match this slot and a mine is bound.
        if (_mine != null && p_event.m_index == m_index && p_event.m_currencyType == m_currencyType)
            UpgradeEventReceived();
    }

    public void HandleEvent(MineBeginUpgradeEvent p_event)
    {
        if (_mine != null && p_event.m_index == m_index && p_event.m_currencyType == m_currencyType)
            UpdateHarvestButton();
    }

    public void HandleEvent(MineCampGenerateEvent p_event)
    {
        if (_mine != null && p_event.m_index == m_index && p_event.m_currencyType == m_currencyType)
            UpdateDisplay();
    }

    void UpdateHarvestButton()
    {
        // A button is shown only while a bound mine reports an available harvest. An existing
        // button is refreshed rather than recreated.
        if (_mine != null && _mine.AvailableHarvest)
        {
            if (m_harvestButton == null)
            {
                m_harvestButton = HarvestButtonDisplay.Create(transform, m_harvestButtonPosition, Harvest);
                m_harvestButton.SetMine(_mine);
            }
            else
            {
                m_harvestButton.UpdateDisplay();
            }
        }
        else if (m_harvestButton != null)
        {
            Destroy(m_harvestButton.gameObject);
            m_harvestButton = null;
        }
    }

    public override void UpdateDisplay(bool p_animated = false)
    {
        base.UpdateDisplay(p_animated);
        UpdateHarvestButton();
    }

    #endregion

    #region Other methods

    public void Upgrade()
    {
        // This does nothing until the tutorial is done. After that, a harvestable mine that is not
        // under construction is harvested, and every other case opens the upgrade popup.
        if (_mine != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            if (_mine != null && _mine.CanHarvest && !_mine.InConstruction)
            {
                Harvest();
            }
            else
            {
                LoadUpgradePopup();
            }
        }
    }

    void LoadUpgradePopup()
    {
        AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject);

        GameObject prefab = Resources.Load("UIPopupUpgradeMine") as GameObject;
        if (prefab != null)
        {
            GameObject popupObj = Instantiate(prefab);

            BuyMinerUpgrade popup = popupObj.GetComponent<BuyMinerUpgrade>();
            if (popup != null)
            {
                popup.SetMine(_mine);
            }

            Popup popupC = popupObj.GetComponent<Popup>();
            if (popupC != null)
            {
                // The popup name encodes index and currency, for example "popup_mine_1_Gold".
                popupC.m_name = "popup_mine_"+m_index+"_"+m_currencyType;
            }

            PopupSystem.ShowPopup(popupObj, BlurMode.NoBlur, true);
        }
    }

    int MaxMineLevel()
    {
        // Returns the highest current upgrade level across all the user's mines. Mines with no
        // current evolution are skipped, and the result is 0 when none qualify.
        int max = 0;
        for (int i = 0; i < Session.UserCurrent.m_mines.Count; i++)
        {
            Mine mine = Session.UserCurrent.m_mines[i];
            if (mine.EvolutionCurrent != null)
            {
                max = Mathf.Max(max, mine.EvolutionCurrent.m_upgrade.m_level);
            }
        }
        return max;
    }

    public void Harvest()
    {
        if (_mine != null)
        {
            if (_mine.CanHarvest)
            {
                // The screen point is read before harvesting and refreshing. UpdateDisplay may
                // destroy the button once no harvest remains.
                Vector3 screenPoint = Camera.main.WorldToScreenPoint(m_harvestButton.transform.position);
                int amount = _mine.Harvest();
                UpdateDisplay();

                NotificationSystem.Publish(new MineHarvestEvent(screenPoint, amount, _mine));
            }
            else
            {
                // When harvest is not possible, a failure event is published and a localized error
                // keyed by the lower-case currency is shown.
                NotificationSystem.Publish(new MineHarvestFailedEvent(null, _mine.Data.m_currency));
                Tutorial.DisplayError("camp.info.cantharvest." + _mine.Data.m_currency.ToString().ToLower(), true);
                AudioGlobalEmitter.PostEvent("UI_Negative");			
            }

            // While the best mine is still level 1, every harvest attempt also opens the upgrade
            // popup.
            if (MaxMineLevel() == 1)
            {
                LoadUpgradePopup();
            }
        }
    }

    #endregion

    protected override void Start()
    {
        base.Start();
        UpdateDisplay();
    }

    protected override void Update()
    {
        base.Update();
        // The button is re-evaluated every frame, so it appears or disappears as harvest
        // availability changes.
        UpdateHarvestButton();
    } 
}
