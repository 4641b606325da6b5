/*
 * Drives one camp building in the world, tied to the unit type in m_unit. UpdateDisplay finds the
 * user's camp for that unit and its roster stock. Update then polls that stock each frame to show
 * a training progress loader above the training spot. Buying goes through base class hooks: they
 * price the camp from its first evolution, create the Camp locally with an empty stock, and batch
 * a "camps_buy" request. The HandleEvent overloads react only to events for the same unit, and
 * most of them only while the session is in active editing.
 */
using UnityEngine;
using EVDENIX.Unity;

public class CampDisplay : BuildingDisplay
{
	public UnitData         m_unit;
    public SpotCollection   m_spotCollection;
    
    private TrainingLoaderDisplay   _trainingDisplay;
    private Transform               _spotTrainingTranform;
    private UnitStock               _stock;

	private bool			_init = false;
    public Vector3          m_trainingLoaderPosition = new Vector3(0, 2, 0);

    protected override void Start()
    {
        base.Start();

        UpdateBuyButton();
		UpdateInteraction();
    }

    protected override void Update()
    {
        base.Update();

        // The loader is kept only while training time remains and the camp has a current
        // evolution. Otherwise any existing loader is destroyed, so it vanishes when training ends
        // or the camp is gone.
        if (_stock != null && _stock.TrainingTimeLeft > 0 && _building != null && _building.EvolutionCurrent != null)
        {
            // The spot transform is cached once found. The loader is created lazily, so a new one
            // appears at the start of each training period.
            if (_spotTrainingTranform == null && m_spotCollection.SpotTraining != null)
                _spotTrainingTranform = m_spotCollection.SpotTraining.transform;

            if (_trainingDisplay == null && _spotTrainingTranform != null)
                _trainingDisplay = TrainingLoaderDisplay.Create(_spotTrainingTranform, m_trainingLoaderPosition);

            if (_trainingDisplay != null)
            {
                // The current evolution is cast to CampEvolution, and its production rate is
                // passed with the remaining time to scale the progress.
                _trainingDisplay.SetProgress(_stock.TrainingTimeLeft, ((CampEvolution)_building.EvolutionCurrent).m_productionRate);
            }
        }
        else if (_trainingDisplay != null)
        {
            Destroy(_trainingDisplay.gameObject);
            _trainingDisplay = null;
        }
    }

	public override void UpdateDisplay(bool p_animated = false)
    {
        // The building is looked up again on each refresh because the camp may have been bought
        // since the last one. _stock changes only when a camp with data exists; otherwise it keeps
        // its previous value.
        _building = Session.UserCurrent.m_camps.Find(c => c.Data.m_unit == m_unit);
        if (_building != null && _building.Data != null)
        {
            _stock = Roster.GetStock(m_unit);
        }
        
        base.UpdateDisplay(p_animated);
    }

    protected override string GetAnimationUpgradeName()
    {
        // Returns null when no building is resolved. Otherwise the camp's name key is used as the
        // upgrade animation name.
        string animationName = null;
        if (_building != null)
            animationName = _building.Data.m_nameKey;

        return animationName;
    }

    public override bool IsUnlocked()
    {
        return m_unit != null && Session.UserCurrent.m_unlockedUnits.Contains(m_unit);
    }

    protected override Sprite GetBuyButtonSprite()
    {
        return m_unit.m_imageFull;
    }

    protected override Price GetBuildingPrice()
    {
       Price price = null;
       CampData campData = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_unit == m_unit);
       if (campData != null)
       {
           // A camp's purchase price is the upgrade price of its first evolution. It is null when
           // no camp data matches m_unit.
           price = campData.m_evolutions[0].m_upgrade.m_price;
       }
       return price;
    }

    protected override void CreateNewBuilding()
    {
        CampData campData = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_unit == m_unit);
        if (campData != null)
        {
            // Create Camp
            Camp camp = new Camp(campData.m_nameKey, 1, -1);
            // The new camp is added to the user's camps locally, before the server request is
            // sent. The unit's stock is then set to zero, and RefillCamp runs on the new camp.
            Session.UserCurrent.m_camps.Add(camp);

            // Give building stock
            Session.UserCurrent.UnitRoster.SetStock(m_unit, 0, -1);
			
			camp.RefillCamp();
        }
    }

    protected override void SendBuyNotification()
    {
        CampData campData = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_unit == m_unit);
        if (campData != null)
        {
            NotificationSystem.Publish(new CampBuyEvent(campData.m_unit));
        }
    }

    protected override void SendBuyRequest()
    {
        CampData campData = Session.Data.m_campDataBase.m_unitCamps.Find(c => c.m_unit == m_unit);
        if (campData != null)
        {
            // The purchase is queued as a batched event and then flushed right away; BuyHandler
            // receives the response.
            System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();
            param.Add("name_key", campData.m_nameKey);
            RequestManager.BatchEvent("camps_buy", param, BuyHandler);
            RequestManager.BatchSend();
        }
    }

    public void HandleEvent(CampBuyEvent p_event)
    {
        // Only a purchase of this display's own unit, during active editing, triggers an animated
        // refresh.
        if (Session.State == UserState.EditingActive)
        {
            if (p_event.m_unit == m_unit)
            {
                UpdateDisplay(true);
            }
        }
    }

    public void HandleEvent(CampUpgradeEvent p_event)
    {
        // Upgrade events are ignored until UpdateDisplay has resolved this display's building.
        if (_building != null && p_event.m_camp.Data.m_unit == m_unit)
        {
            UpgradeEventReceived();
        }
    }

	public void Upgrade()
	{
		if (_building!=null)
		{
			// After the tutorial, upgrading is always allowed. During the tutorial it is allowed
			// only at Step09_UpgradePeasants, when the camp is not under construction and its
			// current level is below 2.
			if (Session.UserCurrent.TutoState == TutorialState.Done ||
				(Session.UserCurrent.TutoState == TutorialState.Step09_UpgradePeasants &&
				 !_building.InConstruction &&
				 _building.EvolutionCurrent.m_upgrade.m_level<2))
			{
				AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace", gameObject, null);
			
				GameObject upgradeDialog = Resources.Load("UIPopupUpgradeCamp") as GameObject;
				
				if (upgradeDialog != null)
				{
					GameObject dialog = Instantiate(upgradeDialog);
					if (_building != null)
					{
						// The building is cast to Camp for the upgrade dialog; Init receives null
						// if it is not a Camp.
						dialog.GetComponent<BuyCampUpgrade>().Init(_building as Camp);
					}
					
					Popup popup = dialog.GetComponent<Popup>();
					if (popup != null)
						popup.m_name = this.gameObject.name;
					
					PopupSystem.ShowPopup(dialog, BlurMode.NoBlur, true);
				}
			}
		}
	}

    public void HandleEvent(CampTrainingBeginEvent p_event)
    {
        if (Session.State == UserState.EditingActive)
        {
            if (p_event.m_unit == m_unit)
            {
                // When training starts, a unit for this camp is generated on the active team.
                DeploymentSystem.GenerateUnit(m_unit, TeamPlayer.Active, null, true, false);
            }
        }
    }

    public void HandleEvent(CampTrainingEndEvent p_event)
    {
        if (Session.State == UserState.EditingActive)
        {
            if (p_event.m_unit == m_unit)
            {
                // When training ends, the training spot first releases its units. Then the unit
                // that is flagged Training with this unit data plays the level-up sequence, is
                // linked to a spot again, and the active army is refilled.
                CampSpot spot = m_spotCollection.SpotTraining;
                if (spot != null)
                {
                    spot.Release();
                }
                
                Unit unit = Unit.m_allUnits.Find(u => u.HasFlag(UnitFlag.Training) && u.m_unitData == p_event.m_unit);
                if (unit != null)
                {
                    // Play training end sequence
                    SequenceSystem.PlaySequence(Session.Data.m_sequenceLevelUp, null, unit, unit.m_transform, unit.m_animation.m_animator);
                    
                    m_spotCollection.LinkToSpot(unit, false);

					FillSquadSystem.FillActiveArmy();
                }
            }
        }
    }
}
