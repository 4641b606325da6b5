/*
 * Shows or hides the world map as an instantiated popup, switching the main camera the opposite
 * way. Start stores the component in a static _instance so the static DisplayWorldMap can be
 * called from anywhere. A call made before any instance exists only sets ShouldDisplayWorldMap,
 * which Start then honors. Every call that finds an instance publishes WorldmapDisplayEvent, even
 * when the state did not change.
 */
using UnityEngine;

public class WorldmapDisplayEvent
{
  public bool m_isDisplayed;

  public WorldmapDisplayEvent (bool p_display)
  {
    m_isDisplayed = p_display;
  }
}

public class OpenWorldmap : MonoBehaviour
{
  private static OpenWorldmap _instance;
  
  public GameObject m_popupWorldmap;
  private GameObject _worldmap;
  private GameObject _cameraMain;

  public static bool WorldmapDisplayed
  {
    get
    {
      // The map counts as displayed only while an instance exists and holds an instantiated map
      // object.
      return _instance != null && _instance._worldmap != null;
    }
  }

  private void Start ()
  {
    _instance = this;
    // Cached so DisplayWorldMap can switch off the main camera while the map is shown.
    _cameraMain = Camera.main.gameObject;

    if (WorldmapCampaign.CloudAnimation || ShouldDisplayWorldMap)
    {
      ShouldDisplayWorldMap = false;
      DisplayWorldMap (true);
    }
  }

  public void OpenWorldMap ()
  {
    if (!WorldmapDisplayed
     && Session.CampaignCurrent != null && Session.CampaignCurrent.m_ordering > 0
     && !Tutorial.TutorialCompleted ("hint_worldmap"))
    {
      // The hint plays only at campaign ordering 3, and only if the map isn't already shown and
      // the hint isn't completed.
      if (Session.CampaignCurrent.m_ordering == 3)
      {
        // Get hero, if there is at least a unit in the current active squad, setup this hero,
        // otherwise setup the first hero find in the roster
        UnitData hero = Session.UserCurrent.UnitRoster.Heroes () [0].UnitData;
        if (Session.UserCurrent.ActiveArmy.m_squads.Count > 0)
        {
          hero = Session.UserCurrent.ActiveArmy.m_squads[0].m_hero;
        }

        var modificators = new System.Collections.Generic.Dictionary<string, object>();
        modificators.Add ("hero", hero);
        
        SequenceSystem.PlaySequence (Session.Data.m_tutorialHintWorldmap, modificators, _instance, _instance.transform);
      }
    }
    DisplayWorldMap (true);
  }

  public static bool ShouldDisplayWorldMap;
  public static void DisplayWorldMap (bool p_display)
  {
    if (_instance != null)
    {
      if (_instance._cameraMain != null)
      {
        // The camera is toggled on every call, even when the map state does not change.
        _instance._cameraMain.SetActive (!p_display);
      }
      
      if (WorldmapDisplayed != p_display)
      {
        if (p_display)
        {
          PopupSystem.CloseAllPopups ();
          
          // m_postTuto is read and then cleared, so the report display is shown only on the first
          // map opening after it was set.
          bool unlockUnit = false;
          if (Session.UserCurrent.m_postTuto)
          {
            unlockUnit = true;
          }
          
          Session.UserCurrent.m_postTuto = false;
          
          if (Session.UserCurrent.TutoState == TutorialState.Done)
          {
            GoogleAnalyticsV3.instance.LogScreen ("Worldmap");
          }

          AudioGlobalEmitter.PostEvent ("Screen_Map");

          _instance._worldmap = GameObject.Instantiate (_instance.m_popupWorldmap) as GameObject;
          Canvas worldmap = _instance._worldmap.GetComponent<Canvas> ();
          GameObject cameraGo = GameObject.FindGameObjectWithTag ("CameraUI");
          if (worldmap != null && cameraGo != null)
          {
            // The popup canvas renders through the UI camera when both are found.
            worldmap.worldCamera = cameraGo.GetComponent<Camera> ();
          }
          
          // A save is triggered each time the map opens.
          AutoSaveSystem.TriggerSave ();
          if (unlockUnit)
          {
            Report.ShowReportDisplay ();
          }
        }
        else
        {
          // The closing sound depends on whether the user is editing the camp.
          if (Session.State == UserState.EditingActive)
          {
            AudioGlobalEmitter.PostEvent ("Screen_Camp");
          }
          else
          {
            AudioGlobalEmitter.PostEvent ("Screen_Plan");
          }
          
          if (_instance._worldmap != null)
          {
            GameObject.Destroy (_instance._worldmap);
            _instance._worldmap = null;
          }
        }
      }
      NotificationSystem.Publish (new WorldmapDisplayEvent (p_display));
    }
    else
    {
      ShouldDisplayWorldMap = true;
    }
  }
}
