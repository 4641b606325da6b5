/*
 * Supplies the storage-specific parts of a resource building display for one currency and slot
 * index: buy rules, price, request key, animation name and building creation. The base display
 * calls these overrides. Buying creates a Storage in the session user's list and updates the bank
 * before the base creation step runs. Upgrade events and taps are handled only when a matching
 * storage is found, and a tap opens the shared upgrade popup bound to that storage.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX;

public class StorageDisplay : ResourceBuildingDisplay
{
	protected override bool CanBuy()
	{
		List<Storage> storages = Session.UserCurrent.m_storages.FindAll(s => s.Currency == m_currencyType);
		// Buying needs at least m_index storages of this currency already owned. For example,
		// m_index 2 needs two existing storages, while m_index 0 falls through to the base check
		// alone.
		return storages.Count >= m_index && base.CanBuy();
	}
	
	protected override string GetBuildingType()
	{
		return "storage";
	}
	
	protected override string GetAnimationUpgradeName()
	{
		return "storage_" + m_currencyType + "_" + m_index;
	}
	
	protected override Price GetBuildingPrice()
	{
		Price price = null;
		// The purchase price is the upgrade price of the first evolution of this currency's
		// storage data, or null when no data exists for the currency.
		StorageData data = Session.Data.m_storagesData.Find(s => s.m_currency == m_currencyType);
		if(data != null)
		{
			price = data.m_evolutions[0].m_upgrade.m_price;
		}
		return price;
	}
	
	protected override string GetBuyRequestKey()
	{
		return "storages_buy";
	}
	
	protected override void CreateNewBuilding()
	{
		Storage newStorage = new Storage(m_currencyType, m_index, 1, -1);
		Session.UserCurrent.m_storages.Add(newStorage);
		// This runs after the Add, so a maximum that is recomputed from the storage list includes
		// the new storage.
		Session.UserCurrent.Bank.UpdateMax(m_currencyType);
        base.CreateNewBuilding();
	}
	
	protected override void UpdateBuilding()
	{
		// The lookup is by currency and slot index, and _building stays null when no owned storage
		// matches, which disables HandleEvent and Upgrade.
		_building = Session.UserCurrent.m_storages.Find(s => s.Data.m_currency == m_currencyType && s.Index == m_index);
	}

	public void Init(bool p_animated)
	{
		UpdateDisplay(p_animated);
	}
	
	public void HandleEvent(StorageUpgradeEvent p_event)
	{
		// Events for other currencies or indices, or those arriving before a storage exists, are
		// ignored.
		if(_building != null && p_event.m_index == m_index && p_event.m_currencyType == m_currencyType)
		{
			UpgradeEventReceived();
		}	
	}

    public void Upgrade()
    {
        // The tap does nothing until a storage exists and the tutorial is finished.
        if (_building != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject);
            
            GameObject uiPopupUpgradeHQ = Resources.Load("UIPopupUpgradeHQ") as GameObject;
            if (uiPopupUpgradeHQ != null)
            {
                GameObject uiPopupUpgradeHQObj = Instantiate<GameObject>(uiPopupUpgradeHQ);

                BuyHQUpgrade displayHQUpgrade = uiPopupUpgradeHQObj.GetComponent<BuyHQUpgrade>();

                if (displayHQUpgrade != null)
                {
                    displayHQUpgrade.SetStorage(_building as Storage);
                }

                Popup popup = uiPopupUpgradeHQObj.GetComponent<Popup>();
                if (popup != null)
                {
                    // The popup name combines index and currency, for example "popup_storage_1_"
                    // followed by the currency value.
                    popup.m_name = "popup_storage_" + m_index + "_" + m_currencyType;
                }

                PopupSystem.ShowPopup(uiPopupUpgradeHQObj, BlurMode.NoBlur, true);
            }
        }
    }
}
