/*
 * Base display for a resource building identified by a building type from the subclass, a currency
 * and an index. It derives unlock and sprite keys from these and sends buy requests. It refreshes
 * itself on matching buy events and on user updates after the tutorial.
 */
using UnityEngine;
using EVDENIX.Unity;
using System.Collections.Generic;

public abstract class ResourceBuildingDisplay : BuildingDisplay
{
    public int m_index;
    public CurrencyType m_currencyType;

    protected abstract void UpdateBuilding();
    protected abstract string GetBuildingType();
    protected abstract string GetBuyRequestKey();

    protected override void Start()
    {
        base.Start();

        UpdateBuilding();
        UpdateDisplay(false);
    }

    public override bool IsUnlocked()
    {
        // Unlock state is looked up by "type.currency" plus the index, so each index of the same
        // kind is unlocked separately.
        return Session.UserCurrent.BuildingIsUnlocked(GetBuildingType() + "." + m_currencyType, m_index);
    }

    protected override Sprite GetBuyButtonSprite()
    {
        // The whole key is lowercased: type "x" with a currency named "Y" gives
        // "unlock.building.x.y".
        return SpriteCollection.Get(("unlock.building." + GetBuildingType() + "." + m_currencyType).ToLower());
    }

    protected override void CreateNewBuilding()
    {
        UpdateBuilding();
        UpdateDisplay(true);
    }

    protected override void SendBuyNotification()
    {
        NotificationSystem.Publish(new BuyResourceBuildingEvent(GetBuildingType(), m_currencyType));
    }

    protected override void SendBuyRequest()
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("index", m_index);
        data.Add("resource_type", m_currencyType);

        // BuyHandler receives the reply; the batch is sent at once.
        RequestManager.BatchEvent(GetBuyRequestKey(), data, BuyHandler);
        RequestManager.BatchSend();
    }

    // Handlers
    public void HandleEvent(BuyResourceBuildingEvent p_event)
    {
        if (p_event.m_type == GetBuildingType() && p_event.m_currency == m_currencyType)
        {
            UpdateBuyButton();
        }
    }

    public void HandleEvent(UserUpdateEvent p_event)
    {
        if (Session.UserCurrent.TutoState == TutorialState.Done)
            UpdateInteraction();
    }
}
