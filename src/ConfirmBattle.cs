/*
 * Confirms and launches a chosen battle. SetBattle must be called first to record the plan id,
 * battle, type, environment and tax. Launch filters by tutorial state, shows a one-time alert for
 * PVP types, requires an active army and enough funds or premium, fades out, and may save the army
 * before RequestBattle. RequestBattle deducts the tax and either starts tutorial battles locally
 * or batches a start action to the server. OpponentPlanHandler then publishes ConfirmBattleEvent
 * and loads the opponent on success, or shows the error, fades back in, clears the current battle
 * and resyncs on failure.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EVDENIX.Unity;

/// <summary>
/// Payload published by OpponentPlanHandler on success, carrying the tax and Session.GameId.
/// </summary>
public class ConfirmBattleEvent
{
    public string m_battleId;
    public Price m_battleTax;
    public ConfirmBattleEvent(Price p_battleTax, string p_battleId)
    {
        m_battleTax = p_battleTax;
        m_battleId = p_battleId;
    }
}
public class ConfirmBattle : MonoBehaviour
{

    /// <summary>
    /// Sent to the server and matched against PVP stage ids. It is a battle plan id, outpost key or
    /// stage key depending on the battle type.
    /// </summary>
    private string _planId;
    private IBattle _battle;

    private Price _battleTax;
    private BattleType _battleType;

    public SequenceData m_sequenceAlert;
    /// <summary>
    /// Per instance: once the alert has played, the next Launch call goes on to start the battle.
    /// </summary>
    private bool _alertDisplayed = false;

    private EnvironmentType _environment;
    /// <summary>
    /// Stored by Launch and read in RequestBattle, which may run later from the ArmyUpdate
    /// callback.
    /// </summary>
    private bool _completeWithPremium;

    /// <summary>
    /// Each battle type stores its location index in a different member, reached through a direct
    /// cast. Forest is returned when no type matches or the index is outside m_environmentType; for
    /// example, index 5 with a list of 3 gives Forest.
    /// </summary>
    private EnvironmentType GetEnvironment()
    {
        EnvironmentType res = EnvironmentType.Forest;
        int locationIndex = -1;
        if (_battleType == BattleType.RaidPVE)
        {
            PVEStage stage = (PVEStage)_battle;
            locationIndex = stage.m_location;
        }
        else if (_battleType == BattleType.Player)
        {
            PVPStage stage = (PVPStage)_battle;
            locationIndex = stage.m_location;
        }
        else if (_battleType == BattleType.Campaign)
        {
            CampaignStage stage = (CampaignStage)_battle;
            locationIndex = stage.m_locationIndex;
        }
        else if (_battleType == BattleType.ConquestPVE || _battleType == BattleType.ConquestPVP)
        {
            Outpost stage = (Outpost)_battle;
            locationIndex = stage.Data.m_location;
        }

        if (locationIndex >= 0 && locationIndex < Session.Data.m_environmentType.Count)
            res = Session.Data.m_environmentType[locationIndex];

        return res;
    }

    /// <summary>
    /// p_battle must be non-null because its type is read immediately. The tax is captured once
    /// here.
    /// </summary>
    public void SetBattle(string p_planId, IBattle p_battle)
    {
        _planId = p_planId;
        _battle = p_battle;

        _battleType = _battle.GetBattleType();

        _environment = GetEnvironment();
      
        _battleTax = _battle.GetBattleTax();
    }

    /// <summary>
    /// Assigned as the missing-resources popup's buy callback. It reruns Launch with the premium
    /// flag, which passes the funds check.
    /// </summary>
    void PrepareBuyWithPremium()
    {
        Launch(true);
    }

    /// <summary>
    /// Only acts after the tutorial is done, setting ShouldOpenTent before the camp loads.
    /// </summary>
    public void OpenCamp()
    {
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            Session.UserCurrent.ShouldOpenTent = true;
            Session.LoadUserCamp();
        }
    }

    public void Launch(bool p_completeWithPremium = false)
    {
        // In any other tutorial state Launch does nothing.
        if (Session.UserCurrent.TutoState == TutorialState.Step02_CampaignHero
            || Session.UserCurrent.TutoState == TutorialState.Step03_Worldmap
            || Session.UserCurrent.TutoState == TutorialState.Step04_ActiveCapture
            || Session.UserCurrent.TutoState == TutorialState.Step10_CampaignTroop
            || Session.UserCurrent.TutoState == TutorialState.Done)
        {
            // With fewer than 3 turtles unlocked, the first launch of a ConquestPVP or Player
            // battle only plays the alert sequence and does not start the battle or close the POI
            // popup.
            if (Session.UserCurrent.NbTurtleUnlocked < 3 && !_alertDisplayed && (_battle.GetBattleType() == BattleType.ConquestPVP || _battle.GetBattleType() == BattleType.Player))
            {
                _alertDisplayed = true;
                SequenceSystem.PlaySequence(m_sequenceAlert, null, this, transform);
            }
            else
            {
                if (Session.UserCurrent.HasActiveArmy)
                {
                    if (_battle != null)
                    {
                        // The funds check is skipped during the tutorial, when there is no tax, or
                        // when premium completion was requested.
                        if (Session.UserCurrent.TutoState != TutorialState.Done || _battleTax == null || BankAccount.Bankable(_battleTax) || p_completeWithPremium)
                        {
                            _completeWithPremium = p_completeWithPremium;
                            CameraFade.StartFade(FadeMode.Out, true);
                            // With unsaved army changes after the tutorial, the army is sent
                            // first. ArmyUpdate then calls RequestBattle on success or fades back
                            // in on failure.
                            if (AutoSaveSystem.Dirty && Session.UserCurrent.TutoState == TutorialState.Done)
                            {
                                RequestManager.BatchEvent("army_update", Session.UserCurrent.ActiveArmy.JSON(false), ArmyUpdate);
                                RequestManager.BatchSend();
                            }
                            else
                            {
                                RequestBattle();
                            }
                        }
                        else
                        {
                            GameObject popupPrefab = Resources.Load("UIPopupBuyMissingResources") as GameObject;
                            GameObject popupObj = GameObject.Instantiate(popupPrefab) as GameObject;
                            if (popupObj != null)
                            {
                                PopupMissingResources popup = popupObj.GetComponent<PopupMissingResources>();
                                popup.OnBuy = PrepareBuyWithPremium;
                                popup.UpdateMissingResources(_battleTax, MissingResourcesType.Battle, _battle);
                                PopupSystem.ShowPopup(popupObj);
                            }
                        }
                    }
                }
                else
                {
                    GameObject.Instantiate(Prefabs.PopupNeedActiveArmy);
                }

                // Runs after every non-alert branch, including the missing-resources popup and the
                // no-army popup.
                WorldMapPopup.ClosePoiPopup();
            }
        }
    }

    public void ArmyUpdate(IDictionary p_values, bool p_success)
    {
        if (p_success)
        {
            RequestBattle();
        }
        else
        {
            CameraFade.StartFade(FadeMode.In, true);
        }
    }

    private void RequestBattle()
    {
        // The tax is subtracted locally before the request is sent.
        if (Session.UserCurrent.TutoState == TutorialState.Done && _battleTax != null)
        {
            Session.UserCurrent.Bank.Sub(_battleTax);
        }

        Session.BattleCurrent = _battle;
        // During the tutorial no server request is made. Campaign and ConquestPVE call the handler
        // directly with success, while other types get no handler call.
        if (Session.UserCurrent.TutoState != TutorialState.Done)
        {
            if (_battleType == BattleType.Campaign)
            {
                OpponentPlanHandler(null, true);
            }
            else if (_battleType == BattleType.ConquestPVE)
            {
                // Loads the outpost's passive army as the opponent and clears GameId, since no
                // server game exists.
                Outpost enemyDefense = _battle as Outpost;
                enemyDefense.PVEData.Load(TeamPlayer.Passive);
                Session.SetOpponent(enemyDefense.PVEData.m_army);
                Session.GameId = null;
                OpponentPlanHandler(null, true);
            }
        }
        else
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string action = null;
            // Each type has its own action and key. Campaign sends Session.CampaignCurrent's
            // ordering rather than data from _battle. If no branch matches, nothing is sent.
            if (_battleType == BattleType.Player)
            {
                action = "raid_pvp_start_battle";
                values.Add("battle_plan_id", _planId);
            }
            else if (_battleType == BattleType.ConquestPVP)
            {
                action = "conquest_pvp_start_battle";
                values.Add("outpost_name_key", _planId);
            }
            else if (_battleType == BattleType.Campaign && Session.CampaignCurrent != null)
            {
                action = "campaign_start_battle";
                values.Add("stage_index", Session.CampaignCurrent.m_ordering);
            }
            else if (_battleType == BattleType.RaidPVE)
            {
                action = "raid_pve_start_battle";
                values.Add("stage_name_key", _planId);
            }
            else if (_battleType == BattleType.ConquestPVE)
            {
                action = "conquest_pve_start_battle";
                values.Add("outpost_name_key", _planId);
            }

            if (action != null)
            {
                if (_completeWithPremium)
                {
                    values.Add("complete_with_premium", true);
                }
                RequestManager.BatchEvent(action, values, OpponentPlanHandler);
                // A user_money_get event is batched with the start action.
                RequestManager.BatchEvent("user_money_get");
                RequestManager.BatchSend();
            }
        }

    }

    public void OpponentPlanHandler(IDictionary p_values, bool p_success)
    {
        // Success also requires Session.BattleCurrent to still be set.
        if (p_success && Session.BattleCurrent != null)
        {
            Session.Environment = _environment;

            NotificationSystem.Publish(new ConfirmBattleEvent(_battleTax, Session.GameId));

            // Campaign and RaidPVE load a PVE opponent. The other types load an opponent plan
            // after preparing the opponent army.
            if (_battleType == BattleType.Campaign || _battleType == BattleType.RaidPVE)
            {
                Session.LoadOpponentPVE();
            }
            else
            {
                if (_battleType == BattleType.Player || _battleType == BattleType.ConquestPVP)
                {
                    // Tags the session's opponent army with the plan id. For Player battles it
                    // also hands every PVP stage with that id to RemoveOldBattle.
                    Session.OpponentArmyCurrent.m_id = _planId;
                    if (_battleType == BattleType.Player)
                    {
                        for (int i = 0; i < StagesContainer.PVPStages.Count; i++)
                        {
                            PVPStage stage = StagesContainer.PVPStages[i];
                            if (stage.m_id == _planId)
                            {
                                StagesContainer.RemoveOldBattle(stage);
                            }
                        }
                    }
                }
                else if (_battleType == BattleType.ConquestPVE)
                {
                    // ConquestPVE takes its opponent from the session's current PVE stage data.
                    Session.PVEStageDataCurrent.Load(TeamPlayer.Passive);
                    Session.SetOpponent(Session.PVEStageDataCurrent.m_army);
                }
                Session.LoadOpponentPlan();
            }
        }
        else
        {
			if (p_values != null && p_values.Contains("code"))
			{
				// The error popup is only shown when the response has a "code" entry.
				ErrorDisplay.DisplayPopupError(p_values);
			}
			CameraFade.StartFade(FadeMode.In, true);

			Session.BattleCurrent = null;

            // Conquest types resync the league and the other three types resync the world map.
            if (_battle.GetBattleType() == BattleType.ConquestPVP || _battle.GetBattleType() == BattleType.ConquestPVE)
            {
                Session.SyncLeague();
            }
            else if (_battle.GetBattleType() == BattleType.Campaign || _battle.GetBattleType() == BattleType.RaidPVE || _battle.GetBattleType() == BattleType.Player)
            {
                Session.SyncWorldmap();
            }
        }
    }

}
