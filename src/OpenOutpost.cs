/*
 * Displays one world-map outpost marker and handles taps on it. SetMap binds the marker to the
 * first outpost in StagesContainer.Outposts whose map matches, then UpdateDisplay refreshes owner
 * color, title, harvest button, under-attack badge and shield visuals from it. UpdateDisplay also
 * reruns on Start, OnEnable and the MineOutpostGenerateEvent handler, while bank updates refresh
 * only the harvest button and Update refreshes the shield countdown every frame. Open routes a tap
 * to harvesting or a confirm popup for the user's own outpost, and to battle or shield info for
 * others. One-shot animation flags on the outpost are cleared when played.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX.Unity;

/// <summary>
/// Carries an outpost, but the handler below ignores it and refreshes whichever outpost this marker
/// is bound to.
/// </summary>
public class MineOutpostGenerateEvent
{
  public Outpost m_outpost;

  public MineOutpostGenerateEvent (Outpost p_outpost)
  {
    m_outpost = p_outpost;
  }
}

public class OpenOutpost : MonoBehaviour
{
  // Private Fields

  private Map _map;
  private Outpost _outpost;
  /// <summary>
  /// Starts at double.MaxValue so the first positive shield value always passes the shield -
  /// _lastShield &lt; 1.0 test in UpdateShieldDisplay.
  /// </summary>
  private double _lastShield = double.MaxValue;

  // Public Fields

  public Text m_title;
  public Image m_image;
  public GameObject m_harvestButton;
  public Image m_harvestBackgroundImage;
  public Image m_harvestIcon;
  public Text m_shieldText;
  public Image m_shieldImage;
  public Sprite m_shieldPlayer;
  public Sprite m_shieldPVE;
  public Sprite m_shieldPVP;
  public GameObject m_underAttack;
  public Text m_underAttackText;
  public Image m_underAttackImage;
  public Sprite m_underAttackPlayer;
  public Sprite m_underAttackPVE;
  public Sprite m_underAttackPVP;
  public Animator m_animator;
  public SequenceData m_sequenceHarvestDisabled;

  // Public Methods

  public void SetMap (Map p_map)
  {
    _map = p_map;
    // If no outpost matches, _outpost keeps its previous value, which is null on a fresh instance,
    // and the display methods then do nothing.
    for (int i = 0; i < StagesContainer.Outposts.Count; ++i)
    {
      Outpost outpost = StagesContainer.Outposts [i];
      if (outpost.Data.m_map == _map)
      {
        _outpost = outpost;
        break;
      }
    }
    UpdateDisplay ();
    // The harvest icon is set only when the matched outpost has a Mine.
    if (_outpost != null && _outpost.Mine != null)
    {
      m_harvestIcon.sprite = Money.Icon (_outpost.Mine.m_type);
    }
  }

  // Private Methods

  private void Start ()
  {
    // Registers this component for the HandleEvent overloads below.
    NotificationSystem.Subscribe (this);
    UpdateDisplay ();
  }

  public void HandleEvent (BankUpdateEvent p_event)
  {
    UpdateHarvestButton ();
  }

  private void OnEnable ()
  {
    UpdateDisplay ();
  }

  public void HandleEvent (MineOutpostGenerateEvent p_event)
  {
    UpdateDisplay ();
  }
  
  private void LeaguePointAnimation()
  {
    if (_outpost != null)
    {
      // Clearing the flag first makes the league point effect fire once per time the flag is set.
      _outpost.LeaguePointAnimation = false;
      GameObject cameraGo = GameObject.FindGameObjectWithTag ("CameraUI");
      if (cameraGo != null)
      {
        Camera cameraUI = cameraGo.GetComponent<Camera> ();
        
        if (cameraUI != null)
        {
          // The marker's world position goes through the UI camera so the collect effect starts on
          // screen at the marker; with no CameraUI-tagged Camera nothing is published, though the
          // flag is already cleared.
          Vector3 screenCoordinates = cameraUI.WorldToScreenPoint (transform.position);
          NotificationSystem.Publish (new LeaguePointCollectEvent (screenCoordinates));
        }
      }
    }
  }

  private void UpdateDisplay ()
  {
    if (_outpost != null)
    {
      if (m_animator != null)
      {
        // Shield is also set by UpdateShieldDisplay every frame; this block adds the one-shot
        // conquest trigger.
        m_animator.SetBool ("Shield", _outpost.Shield > 0.0);
        if (_outpost.ShieldAnimation)
        {
          // Clearing the flag before the trigger makes the conquest animation play once.
          _outpost.ShieldAnimation = false;
          m_animator.SetTrigger ("TriggerConquest");
        }
      }

      if (_outpost.LeaguePointAnimation)
      {
        LeaguePointAnimation ();
      }

      if (m_image != null)
      {
        // Me uses UnitPlayer, OtherPlayer uses UnitPVP, and any other owner falls back to
        // UnitOpponent.
        if (_outpost.Owner == OutpostOwner.Me)
        {
          m_image.color = ColorPalette.Get ("UnitPlayer");
        }
        else if (_outpost.Owner == OutpostOwner.OtherPlayer)
        {
          m_image.color = ColorPalette.Get ("UnitPVP");
        }
        else
        {
          m_image.color = ColorPalette.Get ("UnitOpponent");
        }
      }

      if (m_title != null)
      {
        m_title.text = _outpost.OwnerName;
      }

      UpdateHarvestButton ();

      if (m_underAttack != null)
      {
        // The badge shows only while under attack and once the shield has run out (Shield <= 0).
        m_underAttack.SetActive (_outpost.UnderAttack && _outpost.Shield <= 0.0);
        UpdateUnderAttackDisplay ();
      }
      UpdateShieldDisplay ();
      UpdateShieldIcon ();
    }
  }

  private void UpdateHarvestButton ()
  {
    if (_outpost != null)
    {
      if (m_harvestButton != null)
      {
        // Shown only for the user's own outposts that have a mine reporting an available harvest.
        m_harvestButton.SetActive (_outpost.Mine != null && _outpost.Mine.AvailableHarvest && _outpost.Owner == OutpostOwner.Me);
      }

      if (m_harvestBackgroundImage != null)
      {
        // A red background marks that the bank is full for this mine's money type; every other
        // case resets it to white.
        if (_outpost.Mine != null && Session.UserCurrent.Bank.IsFull (_outpost.Mine.m_type))
        {
          m_harvestBackgroundImage.color = Color.red;
        }
        else
        {
          m_harvestBackgroundImage.color = Color.white;
        }
      }
    }
  }

  private void UpdateUnderAttackDisplay ()
  {
    if (m_underAttackText != null)
    {
      m_underAttackText.text = LanguageManager.GetStringForKey ("outpost.underattack");
    }
    
    if (m_underAttackImage != null)
    {
      // Owner values other than these three leave the sprite unchanged.
      if (_outpost.Owner == OutpostOwner.Me)
      {
        m_underAttackImage.sprite = m_underAttackPlayer;
      }
      else if (_outpost.Owner == OutpostOwner.OtherPlayer)
      {
        m_underAttackImage.sprite = m_underAttackPVP;
      }
      else if (_outpost.Owner == OutpostOwner.Environment)
      {
        m_underAttackImage.sprite = m_underAttackPVE;
      }
    }
  }

  private void UpdateShieldIcon ()
  {
    if ((_outpost != null) && (m_shieldImage != null))
    {
      if (_outpost.Owner == OutpostOwner.Me)
      {
        m_shieldImage.sprite = m_shieldPlayer;
      }
      else if (_outpost.Owner == OutpostOwner.OtherPlayer)
      {
        m_shieldImage.sprite = m_shieldPVP;
      }
      else if (_outpost.Owner == OutpostOwner.Environment)
      {
        m_shieldImage.sprite = m_shieldPVE;
      }
    }
  }

  private void UpdateShieldDisplay ()
  {
    if (_outpost != null)
    {
      double shield = _outpost.Shield;

      if (m_animator != null)
      {
        m_animator.SetBool ("Shield", shield > 0.0);
      }
      
      // Text updates unless the shield grew by 1.0 or more since the last shown value: last 100
      // and now 99.5 gives -0.5 and updates, a jump to 200 gives 100 and keeps the old text.
      if (m_shieldText != null && shield > 0.0 && (shield - _lastShield < 1.0))
      {
        m_shieldText.text = TimerDisplay.StringForTime (shield, true);
        _lastShield = shield;
      }
    }
  }

  public void Update ()
  {
    // Runs every frame so the countdown keeps ticking down.
    UpdateShieldDisplay ();
  }

  public void Harvest ()
  {
    if (_outpost.Mine != null)
    {
      if (_outpost.Mine.CanHarvest)
      {
        // Do the harvest
        int harvestedMoney = _outpost.Mine.Harvest ();
        // Refreshes before publishing so the harvest button reflects the post-harvest state.
        UpdateDisplay ();
        
        GameObject cameraGo = GameObject.FindGameObjectWithTag ("CameraUI");
        if (cameraGo != null)
        {
          Camera cameraUI = cameraGo.GetComponent<Camera> ();
          if (cameraUI != null)
          {
            // The event starts at the harvest button's screen point and carries the amount, the
            // mine and the map name key.
            Vector3 screenCoordinates = cameraUI.WorldToScreenPoint (m_harvestButton.transform.position);
            NotificationSystem.Publish (new MineHarvestEvent (screenCoordinates, harvestedMoney, _outpost.Mine, _outpost.Data.m_map.m_nameKey));
          }
        }
      }
      else
      {
        // On a failed harvest: a failure event, an error whose key ends in the lowercased money
        // type, and a negative UI sound.
        NotificationSystem.Publish (new MineHarvestFailedEvent (_outpost.Data.m_map.m_nameKey, _outpost.Mine.Data.m_currency));
        Tutorial.DisplayError ("camp.info.cantharvest." + _outpost.Mine.m_type.ToString ().ToLower (), true);
        AudioGlobalEmitter.PostEvent ("UI_Negative");
      }
    }
  }

  public void Open ()
  {
    // Any open point-of-interest popup is closed before this tap is handled.
    WorldMapPopup.ClosePoiPopup ();
    if (_outpost != null)
    {
      // My outpost
      if (_outpost.Owner == OutpostOwner.Me)
      {
        // For the user's own outpost, a ready mine is harvested directly; otherwise the outpost
        // confirm popup opens.
        if (_outpost.Mine != null && _outpost.Mine.CanHarvest)
        {
          Harvest ();
        }
        else
        {
          WorldMapPopup.OpenConfirmOutpost (transform, _outpost, 30);
        }
      }
      // Not my outpost and option allowed
      else if (Session.UserCurrent.TutoState == TutorialState.Step03_Worldmap
            || Session.UserCurrent.TutoState == TutorialState.Step04_ActiveCapture
            || Session.UserCurrent.TutoState == TutorialState.Done)
      {
        // An outpost that can't be attacked shows its shield info instead of the battle confirm
        // popup.
        if (_outpost.CanAttack)
        {
          WorldMapPopup.OpenConfirmBattle (transform, _outpost.Data.m_map.m_nameKey, _outpost, 30);
        }
        else
        {
          WorldMapPopup.OpenShieldInfo (transform, 55, _outpost);
        }
      }
    }
  }
}
