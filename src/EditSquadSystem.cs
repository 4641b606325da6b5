/*
 * Runs the squad editing popup as a singleton. NewSquad adds a squad at a position and starts with
 * the hero choice. EditSquad opens an existing squad in edit mode, where picking a troop closes
 * the popup. Close is the shared exit: it may start tutorial sequences, removes a squad that lacks
 * a hero or troop, publishes a selection event and clears the static instance. Reading Instance
 * when no popup is open closes all popups and creates this one.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using EVDENIX;
using DG.Tweening;
using UnityEngine.Events;

public class EditSquadSystem : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in Close; null means the popup is not open.
    /// </summary>
    static EditSquadSystem          _instance;

    Squad                           _squadEdited;

    public GameObject               m_addHero;
    public GameObject               m_addTroop;
    public GameObject               m_DeleteButton;
    public GameObject               m_HeroBackButton;
    public GameObject               m_HeroInfoButton;
    public Text                     m_titleHero;
    public Text                     m_titleTroop;
    
    bool                            _choosingTroop = false;

    bool                            _editMode = false;
    TeamPlayer                      _editTeam;

    /// <summary>
    /// Returns null when the popup is not open, without creating it.
    /// </summary>
    public static Squad SquadEdited
    {
        get
        {
            if (_instance != null)
                return _instance._squadEdited;

            return null;
        }
    }

    public static void PreloadPrefab()
    {
        PrefabPreloader.RequestResource<GameObject>("UIEditSquad");
    }

    public static EditSquadSystem Instance
    {
        get
        {            
            // On first access, every other popup is closed, then the UIEditSquad prefab is shown
            // and its EditSquadSystem component becomes the instance.
            if (_instance == null)
            {
                PopupSystem.CloseAllPopups();

                GameObject prefab = Resources.Load<GameObject>("UIEditSquad");
                GameObject popup = PopupSystem.CreateAndShowPopup(prefab, BlurMode.NoBlur);
                _instance = popup.GetComponentInChildren<EditSquadSystem>();
            }
            return _instance;
        }
    }

    // Return true if edit squad popup is displayed
    public static bool Displayed
    { 
        get 
        {
            // The popup counts as displayed while either the hero grid or the troop grid is
            // active.
            if (_instance != null)
                return _instance.m_addTroop.activeSelf || _instance.m_addHero.activeSelf;
            return false;
        }
    }

    public static bool EditMode
    {
        get
        {
            if (_instance != null)
                return _instance._editMode;
            return false;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    private void UpdateTitles()
    {
        // Update titles
        string title = string.Empty;
        // The title key comes from two choices: editing or creating, and the active or passive
        // team.
        if (_editMode)
        {
            if (_editTeam == TeamPlayer.Active)
            {
                title = EVDENIX.Unity.LanguageManager.GetStringForKey("menusquad.editattack");
            }
            else
            {
                title = EVDENIX.Unity.LanguageManager.GetStringForKey("menusquad.editdefense");
            }
        }
        else
        {
            if (_editTeam == TeamPlayer.Active)
            {
                title = EVDENIX.Unity.LanguageManager.GetStringForKey("menusquad.createattack");
            }
            else
            {
                title = EVDENIX.Unity.LanguageManager.GetStringForKey("menusquad.createdefense");
            }
        }

        if (m_titleHero != null)
        {
            m_titleHero.text = title;
        }
        
        if (m_titleTroop != null)
        {
            m_titleTroop.text = title;
        }
    }
    
    // Create a new squad
    public static void NewSquad(TeamPlayer p_team, Vector3 p_position, int p_index = -1)
    {
        // New squads can be made only with no tutorial or after it is done; in any other state the
        // call does nothing.
        if (Session.UserCurrent.TutoState == TutorialState.None ||
            Session.UserCurrent.TutoState == TutorialState.Done)
        {
            // Create squad
            if (_instance != null && _instance._squadEdited != null)
            {
                Close();
            }

            if (Session.State == UserState.EditingActive)
                AudioGlobalEmitter.PostEvent("UI_TurtleSquad");
            else
                AudioGlobalEmitter.PostEvent("UI_Generic_Light");
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace");

            EditSquadSystem instance = EditSquadSystem.Instance;

            instance._choosingTroop = false;
            instance._editTeam = p_team;
            instance.UpdateTitles();

            Army army = null;
            // A squad is added only in the two editing states. In other states the popup still
            // opens, but with no squad, ActionSelectHero shows nothing.
            if (Session.State == UserState.EditingActive || Session.State == UserState.EditingPassive)
            {
                army = Session.UserArmy;
            }

            if (army != null)
            {
                Squad squad = army.AddSquad(p_team, p_index);
                squad.SetDeployPosition(p_position, true, false);
                // The army changed, so autosave is marked dirty before the new squad is selected
                // for editing.
                AutoSaveSystem.Dirty = true;
                instance._squadEdited = squad;

                SelectHero();

                NotificationSystem.Publish(new NewSquadEvent(squad));
                NotificationSystem.Publish(new SquadEditionSelectionEvent());
            }
		
			GoogleAnalyticsV3.instance.LogScreen("Edit Squad");
        }
    }

    // Edit a squad
    public static void EditSquad(Squad p_squadEdited)
    {
        // Editing existing squads needs the tutorial to be done, a stricter rule than NewSquad.
        if (Session.UserCurrent.TutoState == TutorialState.Done)
        {
            if (_instance != null && _instance._squadEdited != null)
            {
                Close();
            }

			EditSquadSystem instance = EditSquadSystem.Instance;
            if (Session.State == UserState.EditingActive)
                AudioGlobalEmitter.PostEvent("UI_TurtleSquad");
            AudioGlobalEmitter.PostEvent("UI_Clic_BuildingPlace");

            // The team comes from the squad's membership in the active army; a squad outside it is
            // treated as passive.
            if (Session.UserCurrent.ActiveArmy.m_squads.Contains(p_squadEdited))
            {
                instance._editTeam = TeamPlayer.Active;
            }
            else
            {
                instance._editTeam = TeamPlayer.Passive;
            }

            instance._squadEdited = p_squadEdited;

            // For a freshly created popup, SelectTroop runs while _editMode is still false, so it
            // shows the troop grid instead of closing. Edit mode is turned on afterwards, so the
            // next troop choice closes the popup.
            SelectTroop();
		
			GoogleAnalyticsV3.instance.LogScreen("Edit Squad");

            instance._editMode = true;
            instance.UpdateTitles();
            instance.m_addTroop.GetComponent<GridTroop>().Refresh();
            instance.m_addHero.GetComponent<GridHero>().Refresh();

            NotificationSystem.Publish(new SquadEditionEvent(instance._squadEdited));
            NotificationSystem.Publish(new SquadEditionSelectionEvent());
        }
    }

    // Choose an hero for the squad
    public static void SelectHero()
    {
        Instance.ActionSelectHero(false);
    }

    public void ActionSelectHero (bool p_backButtonEnable = false)
    {
        if (_squadEdited != null)
        {
            // The back button's visibility comes from the parameter, and the info button always
            // starts hidden.
            m_HeroBackButton.SetActive(p_backButtonEnable);
            m_HeroInfoButton.SetActive(false);

            m_addHero.SetActive(true);
            m_addTroop.SetActive(false);
        }
    }

    // Choose an troop for the squad
    public static void SelectTroop()
    {
        Instance.ActionSelectTroop();
    }

    public void ActionSelectTroop()
    {      
        // In edit mode, choosing a troop ends editing. In create mode, the troop grid replaces the
        // hero grid and the delete button is hidden. _choosingTroop is set in both cases, and
        // ActionBack relies on it.
        if (_editMode)
        {
            Close();
        }
        else
        {
            m_addHero.SetActive(false);
            m_addTroop.SetActive(true);
            if (m_DeleteButton != null)
            {
                m_DeleteButton.SetActive(false);
            }
        }
        _choosingTroop = true;
    }


    // Remove squad edited
    public static void RemoveSquadEdited()
    {
        Instance.RemoveSquad();
    }

    public void RemoveSquad()
    {
        _squadEdited.Remove();
        Close();
    }
    // Back button pressed
    public void ActionBack()
    {
        // Once troop choice has been reached, going back from the hero grid returns to the troop
        // grid. In every other case, back closes the popup.
        if (_choosingTroop && m_addHero.activeSelf)
        {
            m_addHero.SetActive(false);
            m_addTroop.SetActive(true);
        }
        else
        {
            Close();
        }
    }

	public void ActionClose()
	{
		Close();
	}
    // Close
    public static void Close(bool p_closePopup = true)
    {
        if (_instance != null)
        {
            // Check unlock insufficient unit capacity tutorial
            Squad squadEdited = SquadEdited;
            // If the squad's camp is too small for its troop and the insufficient_unit_capacity
            // tutorial is unfinished, that tutorial plays. It gets the troop, the hero, the squad
            // and, if one exists, the hero of another squad in the active army.
            if (squadEdited != null && squadEdited.IsCampTooSmall(squadEdited.UnitType) && !Tutorial.TutorialCompleted("insufficient_unit_capacity"))
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("troop", squadEdited.UnitType);
                parameters.Add("hero", squadEdited.m_hero);
                parameters.Add("squad", squadEdited); 
                Squad otherSquadWithHero = Session.UserCurrent.ActiveArmy.m_squads.Find(s => s != squadEdited && s.m_hero != null);
                if (otherSquadWithHero != null && otherSquadWithHero.m_hero != null)
                {
                    parameters.Add("otherHero", otherSquadWithHero.m_hero);
                }
                SequenceSystem.PlaySequence(Session.Data.m_tutorialInsufficientCapacity, parameters, _instance, _instance.transform, null);
            }

            if (_instance._squadEdited != null)
            {
                // A squad without a hero or a troop is discarded. For a complete new squad, the
                // hero talks during active editing. During passive editing, the first_conquest
                // tutorial plays if it is still unfinished.
                if (_instance._squadEdited.m_hero == null || _instance._squadEdited.UnitType == null)
                {
                    _instance._squadEdited.Remove();
                }
                else if (_instance._squadEdited.m_hero != null && !_instance._editMode && Session.State == UserState.EditingActive)
                {
                    Tutorial.DisplayHeroTalk(_instance._squadEdited.m_hero, null);
                }
                else if (!_instance._editMode && 
                         Session.State == UserState.EditingPassive && 
                         !Tutorial.TutorialCompleted("first_conquest"))
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("hero", SquadEdited.m_hero);
                    SequenceSystem.PlaySequence(Session.Data.m_tutorialFirstConquest, parameters, _instance, _instance.transform, null);
                }
                // The edited squad is cleared before the event is published, so listeners see that
                // no squad is being edited.
                _instance._squadEdited = null;
                NotificationSystem.Publish(new SquadEditionSelectionEvent());
            }

            // The instance is cleared before the popup closes, so a second Close, such as one
            // through OnPopupClose, finds no instance and does nothing.
            _instance = null;

            if (p_closePopup)
            {
                PopupSystem.ClosePopup(true);
            }
        }
    }

    /// <summary>
    /// Runs the squad cleanup without asking the popup system to close the popup again.
    /// </summary>
    public void OnPopupClose()
    {
        Close(false);
    }
}
