/*
 * Camp upgrade popup. On top of the base popup it shows the camp's population figures and unit
 * image, logs analytics and sends the camp upgrade request. Init must run first because it stores
 * the camp and starts the refresh, and the display code reads _camp without checks.
 * BuyCampUpgradeEvent simply pairs camp data with an evolution.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuyCampUpgradeEvent
{
    public CampData         m_camp;
    public CampEvolution    m_upgrade;

    public BuyCampUpgradeEvent(CampData p_camp, CampEvolution p_upgrade)
    {
        m_camp      = p_camp;
        m_upgrade   = p_upgrade;
    }
}

public class BuyCampUpgrade : BuyBuildingUpgrade
{
    public Color m_upgradeIncreaseColor;

    public Text m_maxPopulation;

    public Text m_inCampLabel;
    public Text m_onTurtlesLabel;
    public Text m_inTrainingLabel;

    public Text m_inCamp;
    public Text m_onTurtles;
    public Text m_inTraining;
    public Image m_image;

    public CampDataDisplay m_display;
    private Camp _camp;

    /// <summary>
    /// Empty; the refresh coroutine is started from Init instead, once _camp is set.
    /// </summary>
    void OnEnable()
    {
    }

    public void Init(Camp p_camp)
    {
        _camp = p_camp;
        StartUpdateDisplay();
        // Analytics are logged only after the tutorial, tagging the screen with the unit's name
        // key as custom dimension 5.
        if (_camp != null && _camp.Data != null && _camp.Data.m_unit != null && Session.UserCurrent.TutoState == TutorialState.Done)
        {
            GoogleAnalyticsV3.instance.LogScreen(new AppViewHitBuilder()
                                                        .SetScreenName("Camp Upgrade")
                                                        .SetCustomDimension(5, _camp.Data.m_unit.m_nameKey));
        }
    }

    protected override Building GetBuilding()
    {
        return _camp;
    }

    protected override string GetUpgradingString()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey("upgrading.camp");
    }

    protected override void SendBuyUpgradeRequest(bool p_completeWithPremium)
    {
        // Sends the camp's name key and the level being bought. A money refresh is batched with it
        // so both go out in one send.
        var dict = new Dictionary<string, object> { { "name_key", _camp.Data.m_nameKey }, { "level", _camp.EvolutionNext.m_upgrade.m_level } };

        if (p_completeWithPremium)
        {
            dict.Add("complete_with_premium", true);
        }

        EVDENIX.Unity.RequestManager.BatchEvent("camps_upgrade", dict, BuyHandler);
        EVDENIX.Unity.RequestManager.BatchEvent("user_money_get", null, null);
        EVDENIX.Unity.RequestManager.BatchSend();
    }

    protected override void UpdateDisplay()
    {
        CampEvolution evolutionCurrent = this._camp.EvolutionCurrent;
        CampEvolution evolutionNext = this._camp.EvolutionNext;

        if (evolutionCurrent != null)
        {
            if (evolutionNext != null)
            {
                if (m_maxPopulation != null)
                {
                    // Shows current capacity with the gain, so 10 to 15 reads 10 +5. At the last
                    // evolution only the current value is shown.
                    m_maxPopulation.text = GetIncreaseString(evolutionCurrent.m_maxPopulation, evolutionNext.m_maxPopulation);
                }
            }
            else if (m_maxPopulation != null)
            {
                m_maxPopulation.text = evolutionCurrent.m_maxPopulation.ToString();
            }

            int numberinCamp = Session.UserCurrent.UnitRoster.NumberOfUnit(_camp.Data.m_unit);
            // The In camp text uses this count, not numberinCamp.
            int numberOfUnit = Session.UserCurrent.UnitRoster.NumberOfUnit(_camp.Data.m_unit, true);
            // Units in training are the capacity not yet filled in camp: capacity 20 with 12 in
            // camp gives 8.
            int numberInTraining = evolutionCurrent.m_maxPopulation - numberinCamp;
            int numberOnTurtle = Session.UserCurrent.ActiveArmy.NumberOfUnit(_camp.Data.m_unit.m_nameKey);

            if (m_inTraining != null)
            { m_inTraining.text = numberInTraining.ToString(); }
            if (m_inCamp != null)
            { m_inCamp.text = numberOfUnit.ToString(); }
            if (m_onTurtles != null)
            { m_onTurtles.text = numberOnTurtle.ToString(); }

            if (m_inTrainingLabel != null)
            { m_inTrainingLabel.text = EVDENIX.Unity.LanguageManager.GetStringForKey("camp.training"); }
            if (m_inCampLabel != null)
            { m_inCampLabel.text = EVDENIX.Unity.LanguageManager.GetStringForKey("camp.incamp"); }
            if (m_onTurtlesLabel != null)
            { m_onTurtlesLabel.text = EVDENIX.Unity.LanguageManager.GetStringForKey("camp.onturtles"); }
        }

        // The base refresh runs after the camp figures so the title, level and evolution buttons
        // also update.
        base.UpdateDisplay();

        if (m_display != null)
        {
            m_display.SetCampData(_camp.Data, _camp.EvolutionCurrent);
        }
        if(m_image != null)
        {
            m_image.sprite=_camp.Data.m_unit.m_imageFull;
        }
    }

    private string GetIncreaseString(int _previousValue, int _nextValue)
    {
        string result = _previousValue.ToString();
        int diff = _nextValue - _previousValue;
        // A zero difference shows only the previous value.
        if (diff != 0)
        {
            result += " " + EVDENIX.Unity.Utils.GetColorString(m_upgradeIncreaseColor, "+" + (_nextValue - _previousValue).ToString());
        }
        return result;
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (p_success == false)
        {
            // A failed upgrade request restarts the session.
            Session.Reboot();
        }
    }

}
