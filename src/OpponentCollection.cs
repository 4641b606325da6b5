/*
 * Populates world-map slot transforms with battle, campaign and outpost markers. UpdateDisplay
 * runs on OnEnable and on WorldmapUpdateEvent; it clears every slot and stops pending coroutines.
 * After the tutorial it fills PVE battles, PVP battles and old battles, then always the current
 * campaign stage, and from Step08 onward the outposts. Markers are created by FillSlot coroutines,
 * which delay new PVE battles until popups close and sum their positions so the map can pan to
 * their average. FillOutposts runs last and clears the slots it uses.
 */
using UnityEngine;
using System.Collections;

public class OpponentCollection : MonoBehaviour
{
  public Transform m_slots;

  public Transform m_slotsAboveClouds;

  public GameObject m_opponent;

  public GameObject m_outpost;

  public GameObject m_campaignSuccess;

  /// <summary>
  /// Stagger for new PVE battles: FillSlot copies it before its first yield, so stages get 0, 0.5,
  /// 1.0 s and so on.
  /// </summary>
  private float _addedTime = 0.0f;
  /// <summary>
  /// _focusPosition sums the negated slot positions of new battles and _focusCount counts them;
  /// e.g. new battles at (100,0) and (300,0) give (-400,0)/2 = (-200,0) as the pan target.
  /// </summary>
  private int _focusCount = 0;
  private bool _init = false;
  private Vector2 _focusPosition = Vector2.zero;

  // Private Methods

  private void Awake ()
  {
    NotificationSystem.Subscribe (this);
  }

  private void OnEnable ()
  {
    UpdateDisplay ();
  }

  private void OnDestroy ()
  {
    // Stops pending FillSlot delays so they don't touch slots after this object is destroyed.
    StopAllCoroutines ();
  }

  public void HandleEvent (WorldmapUpdateEvent p_event)
  {
    UpdateDisplay ();
  }

  private void FillPVPStage ()
  {
    for (int i = 0; i < StagesContainer.PVPStages.Count; ++i)
    {
      PVPStage stage = StagesContainer.PVPStages [i];
      StartCoroutine (FillSlot (stage.m_id, stage.m_location, stage));
    }
  }

  private void FillPVEStage ()
  {
    _addedTime = 0.0f;
    for (int i = 0; i < StagesContainer.PVEStages.Count; ++i)
    {
      PVEStage stage = StagesContainer.PVEStages [i];
      if (stage.Data != null)
      {
        // Loading comes first because the slot id is read from the loaded army.
        stage.Data.Load (TeamPlayer.Passive);
        StartCoroutine (FillSlot (stage.Data.m_army.m_id, stage.m_location, stage));
        // Added after StartCoroutine, so the stage just started still saw the previous value.
        _addedTime += 0.5f;
      }
    }
  }

  private void FillCampaignStage ()
  {
    var currentCampaign = Session.CampaignCurrent;
    if (currentCampaign != null)
    {
      // The campaign marker is skipped during the Step03_Worldmap tutorial state.
      if (currentCampaign.Data != null && Session.UserCurrent.TutoState != TutorialState.Step03_Worldmap)
      {
        currentCampaign.Data.Load (TeamPlayer.Passive);
        StartCoroutine (FillSlot (currentCampaign.Data.m_army.m_id, currentCampaign.m_locationIndex, currentCampaign));
        // When the current stage has no masterlock, the first stage from here on with
        // masterlockLevel > 0 is shown above the clouds with an empty id; setting i to Count ends
        // the loop after that match.
        if (currentCampaign.m_masterlockLevel <= 0)
        {
          for (int i = Session.Data.m_campaign.IndexOf (currentCampaign); i < Session.Data.m_campaign.Count; ++i)
          {
            var stage = Session.Data.m_campaign [i];
            if (stage.m_masterlockLevel > 0)
            {
              StartCoroutine (FillSlot (string.Empty, stage.m_locationIndex, stage, true));
              i = Session.Data.m_campaign.Count;
            }
          }
        }
      }

      // During the cloud animation, the previous stage's slot children are hidden, a success
      // effect plays there and is destroyed after 4 s, and the slot children are re-enabled after
      // 5 s.
      if (WorldmapCampaign.CloudAnimation && currentCampaign.m_ordering - 1 >= 0)
      {
        CampaignStage previousCampaign = CampaignStage.CampaignStageForIndex (currentCampaign.m_ordering - 1);
        Transform previousSlot = m_slots.GetChild (previousCampaign.m_locationIndex);

        if (previousSlot != null)
        {
          EnableSlot (previousSlot, false);

          GameObject instance = Instantiate (m_campaignSuccess) as GameObject;
          Animator animator = instance.GetComponent<Animator> ();
          if (animator != null)
          {
            animator.SetBool ("IsBossBattle", previousCampaign.m_masterlockLevel > 0);
            if (previousCampaign.m_masterlockLevel > 0)
            {
              animator.Play ("BossIdle");
            }
          }
          instance.transform.SetParent (previousSlot, false);
          Destroy (instance, 4f);

          StartCoroutine (DelayEnableSlot (previousSlot, true, 5.0f));
        }
      }
    }
  }

  private void FillOutposts ()
  {
    // With no current campaign, every outpost location qualifies.
    int maxLocation = int.MaxValue;
    if (Session.CampaignCurrent != null)
    {
      maxLocation = Session.CampaignCurrent.m_locationIndex;
    }
    for (int i = 0; i < Session.Data.m_outposts.Count; ++i)
    {
      OutpostData outpostData = Session.Data.m_outposts [i];
      // Locations without a matching slot child are skipped.
      if (outpostData.m_location < m_slots.childCount)
      {
        Transform slot = m_slots.GetChild (outpostData.m_location);
        CleanSlot (slot);
        // Outposts beyond the current campaign location have their slot cleared but get no marker.
        if (outpostData.m_location <= maxLocation)
        {
          // Outpost
          GameObject outpost = GameObject.Instantiate (m_outpost) as GameObject;
          outpost.transform.SetParent (slot, false);
          OpenOutpost openOutpost = outpost.GetComponent<OpenOutpost> ();
          openOutpost.SetMap (outpostData.m_map);
        }
      }
    }
  }

  private void ShowOldBattles ()
  {
    for (int i = 0; i < StagesContainer.OldBattles.Count; ++i)
    {
      IBattle battle = StagesContainer.OldBattles [i];
      StartCoroutine (FillSlot (string.Empty, battle.LocationIndex, battle));
    }
  }

  private IEnumerator DelayEnableSlot (Transform p_transform, bool p_enable, float p_delay)
  {
    yield return new WaitForSeconds (p_delay);
    EnableSlot (p_transform, p_enable);
  }

  private void EnableSlot (Transform p_transform, bool p_enable)
  {
    for (int i = 0; i < p_transform.childCount; ++i)
    {
      Transform childTransform = p_transform.GetChild (i);
      childTransform.gameObject.SetActive (p_enable);
    }
  }

  private IEnumerator FillSlot (string p_id, int p_location, IBattle p_battle, bool p_aboveClouds = false)
  {
    Transform slot = m_slots.GetChild (p_location);
    if (p_aboveClouds)
    {
      // Clones the slot with matching anchored position and scale under m_slots, then moves it to
      // m_slotsAboveClouds keeping its world position; scale is set again after the move.
      Transform fakeSlot = Instantiate (slot) as Transform;
      fakeSlot.SetParent (m_slots, false);
      fakeSlot.GetComponent<RectTransform> ().anchoredPosition = slot.GetComponent<RectTransform> ().anchoredPosition;
      fakeSlot.localScale = slot.localScale;
      fakeSlot.SetParent (m_slotsAboveClouds, true);
      fakeSlot.localScale = slot.localScale;
      slot = fakeSlot;
    }

    if (slot != null)
    {
      CleanSlot (slot);

      BattleType type = p_battle.GetBattleType ();
      bool battleIsNew = false;
      bool battleIsOld = false;
      if (type == BattleType.RaidPVE || type == BattleType.PVE)
      {
        // The position sum and counter update before the first yield, so UpdateDisplay already
        // sees them when it computes the pan.
        if (StagesContainer.IsNew (p_battle))
        {
          _focusPosition += new Vector2 (-slot.localPosition.x, -slot.localPosition.y);
          ++_focusCount;
          battleIsNew = true;
          
          float addedTime = _addedTime;
          // The marker waits 0.5 s, then for popups to close, then 0.5 s more if old battles exist
          // plus its stagger, then for popups again.
          yield return new WaitForSeconds (0.5f);

          while (PopupSystem.DisplayingPopup)
          {
            yield return new WaitForEndOfFrame ();
          }

          float waitTime = 0.0f;
          if (StagesContainer.OldBattles.Count > 0)
          {
            waitTime = 0.5f;
          }
          yield return new WaitForSeconds (waitTime + addedTime);
          
          while (PopupSystem.DisplayingPopup)
          {
            yield return new WaitForEndOfFrame ();
          }
          // Cleared again because other fills may have placed markers in this slot during the
          // wait.
          CleanSlot (slot);
        }
        else if (StagesContainer.IsOld (p_battle))
        {
          battleIsOld = true;
        }
      }

      GameObject outpost = GameObject.Instantiate (m_opponent) as GameObject;
      outpost.transform.SetParent (slot, false);

      BattleDisplay battleDisplay = outpost.GetComponent<BattleDisplay> ();
      OpenBattle openBattle = outpost.GetComponent<OpenBattle> ();

      if (battleDisplay != null)
      {
        battleDisplay.SetBattle (p_battle, p_aboveClouds, battleIsNew, battleIsOld);
      }
      
      if (openBattle != null)
      {
        openBattle.SetBattle (p_id, p_battle);
      }
    }
    yield return null;
  }

  private void UpdateDisplay ()
  {
    _focusPosition = Vector2.zero;
    _focusCount = 0;
    CleanSlots ();
    // Stops the delayed fills from the previous refresh so stale markers can't appear after the
    // slots were cleared.
    StopAllCoroutines ();

    if (Session.UserCurrent.TutoState == TutorialState.Done)
    {
      FillPVEStage ();
      FillPVPStage ();
      ShowOldBattles ();
      // IsNew and IsOld run inside StartCoroutine before any yield, so they see the battle diff
      // before it is cleared here.
      StagesContainer.ClearDiffBattles ();
    }

    FillCampaignStage ();

    if (Session.UserCurrent.TutoState >= TutorialState.Step08_DefendFirstBattle)
    {
      FillOutposts ();
    }

    // The map pans only when the summed offset is non-zero.
    if (_focusPosition != Vector2.zero)
    {
      WorldMapPopup.AnimatePosition (_focusPosition / (float)_focusCount, true);
    }
  }

  private void CleanSlots ()
  {
    for (int i = 0; i < m_slots.childCount; ++i)
    {
      Transform slot = m_slots.GetChild (i);
      CleanSlot (slot);
    }

    for (int i = 0; i < m_slotsAboveClouds.childCount; ++i)
    {
      // Clones above the clouds are destroyed entirely, not just emptied.
      Destroy (m_slotsAboveClouds.GetChild (i).gameObject);
    }
  }

  private void CleanSlot (Transform p_transform)
  {
    if (p_transform != null)
    {
      for (int i = 0; i < p_transform.childCount; ++i)
      {
        Transform child = p_transform.GetChild (i);
        if (child != null)
        {
          // Destroy takes effect at the end of the frame, so childCount stays stable while this
          // loop runs.
          Destroy (child.gameObject);
        }
      }
    }
  }
}
