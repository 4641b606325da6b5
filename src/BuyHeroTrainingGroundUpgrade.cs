/*
 * Drives the training-ground upgrade panel on top of the shared BuyBuildingUpgrade flow. The base
 * class calls the overrides here for the title, the building and the display refresh, and this
 * class adds a hero grid refresh after each base refresh. A purchase goes out as a batched
 * hero_tent_upgrade event followed by a money fetch, and a failed reply reboots the session.
 * OpenInfo shows a separate info popup with the localized title and text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;
using EVDENIX;

public class BuyHeroTrainingGroundUpgrade : BuyBuildingUpgrade
{
    public GridHero m_gridHero;

    private void Start()
    {
        // Screen logging is skipped while the tutorial is still running.
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            GoogleAnalyticsV3.instance.LogScreen("Select Training");
        }
    }

    protected override string GetTitleString()
    {
        string text = LanguageManager.GetStringForKey("camp.trainingground.title");
        return text;
    }

    protected override Building GetBuilding()
    {
        return null;
    }

    protected override void UpdateDisplay()
    {
        base.UpdateDisplay();
        if (m_gridHero != null)
        {
            m_gridHero.Refresh();
        }
    }

    protected override void SendBuyUpgradeRequest(bool p_completeWithPremium)
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("level", GetBuilding().EvolutionNext.m_upgrade.m_level);

        if (p_completeWithPremium)
        {
            dic.Add("complete_with_premium", true);
        }

        RequestManager.BatchEvent("hero_tent_upgrade", dic, BuyHandler);
        RequestManager.BatchEvent("user_money_get");
        RequestManager.BatchSend();
    }

    public void BuyHandler(IDictionary p_values, bool p_success)
    {
        if (!p_success)
        {
            Session.Reboot(false, false, false);
        }
    }

    public void OpenInfo()
    {
        GameObject info = (GameObject)Instantiate(Prefabs.PopupInfo);
        PopupInfoDisplay display = info.GetComponent<PopupInfoDisplay>();
        display.UpdateInfo(LanguageManager.GetStringForKey("camp.trainingground.title"), LanguageManager.GetStringForKey("camp.trainingground.info"));
        PopupSystem.AddPopup(info);
    }
}
