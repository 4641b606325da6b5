/*
 * Storage upgrade popup that shows the storage's capacity, the gain from the next level and the
 * currency icon, and sends the storage upgrade request. SetStorage must be called before anything
 * shows. Until then UpdateDisplay, including the base refresh started on enable, does nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using EVDENIX;

public class BuyHQUpgrade : BuyBuildingUpgrade
{
    private Storage _storage;

    public Text m_maxStorage;
    public Text m_maxStorageLabel;
    public Color m_upgradeIncreaseColor;
    public Image        m_storageIcon;

    protected override Building GetBuilding()
    {
        return _storage;
    }

    protected override void SendBuyUpgradeRequest(bool p_completeWithPremium)
    {
        if (_storage != null)
        {
            // The storage is identified by its currency and index, along with the level being
            // bought.
            var dict = new Dictionary<string, object> { { "level", GetBuilding().EvolutionNext.m_upgrade.m_level }, { "resource_type", _storage.Currency },  { "index", _storage.Index } };

            if (p_completeWithPremium)
            {
                dict.Add("complete_with_premium", true);
            }

            EVDENIX.Unity.RequestManager.BatchEvent("storages_upgrade", dict, BuyHandler);
            EVDENIX.Unity.RequestManager.BatchEvent("user_money_get", null, null);
            EVDENIX.Unity.RequestManager.BatchSend();
        }
    }

    private void Start()
    {
        UpdateDisplay();
    }

    public void SetStorage(Storage p_storage)
    {
        _storage = p_storage;
    }

    protected override void UpdateDisplay()
    {
        if(_storage != null)
        {
            base.UpdateDisplay();
            // The icon key is built from the storage currency in lower case.
            m_storageIcon.sprite = SpriteCollection.Get(("unlock.building.storage." + _storage.Data.m_currency.ToString().ToLower()));
            if (_storage.EvolutionNext != null)
            {
                // Before the last level the capacity shows its gain, so 5000 to 7500 reads as
                // grouped 5000 followed by a coloured +2500. At the last level only the grouped
                // current capacity is shown.
                m_maxStorage.text = GetIncreaseString(_storage.EvolutionCurrent.StorageCapacity, _storage.EvolutionNext.StorageCapacity);
                m_maxStorageLabel.text = EVDENIX.Unity.LanguageManager.GetStringForKey("camp.hq.label");
            }
            else if (_storage.EvolutionCurrent != null)
            {
                m_maxStorage.text = EVDENIX.Unity.Utils.GroupNumberSeparated(_storage.EvolutionCurrent.StorageCapacity);
                m_maxStorageLabel.text = EVDENIX.Unity.LanguageManager.GetStringForKey("camp.hq.label");
            }
        }
    }

    private string GetIncreaseString(int _previousValue, int _nextValue)
    {
        string result = EVDENIX.Unity.Utils.GroupNumberSeparated(_previousValue);
        int diff = _nextValue - _previousValue;
        if (diff != 0)
        {
            result += " " + EVDENIX.Unity.Utils.GetColorString(m_upgradeIncreaseColor, "+" + EVDENIX.Unity.Utils.GroupNumberSeparated(_nextValue - _previousValue));
        }
        return result;
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (p_success == false)
        {
            // A failed request restarts the session.
            Session.Reboot();
        }
    }
}
