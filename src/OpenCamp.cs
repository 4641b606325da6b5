/*
 * Drives a camp entry button and its "next unlock" badge. Open loads the user's camp only in
 * certain tutorial states, and OpenInfo shows the player info popup only once the tutorial is
 * done. UpdateDisplay runs at Start and tries candidates in a fixed priority order: an unlocked
 * unit without a camp, an unbuilt turtle squad, the hero shop, the forge, storages, then mines. It
 * stops at the first candidate that yields a sprite and hides the badge when none does.
 */
using UnityEngine;
using UnityEngine.UI;

public class OpenCamp : MonoBehaviour
{
  /// <summary>
  /// Static, so one value is shared by every OpenCamp instance; Open reads it only in one tutorial
  /// state.
  /// </summary>
  public static bool m_disabled;

  public void Start ()
  {
    UpdateDisplay ();
  }

  public void OpenInfo ()
  {
    // In any other tutorial state the tap is ignored.
    if (Session.UserCurrent.TutoState == TutorialState.Done)
    {
      WorldMapPopup.OpenPlayerInfo (transform, 30, Session.LeagueCurrent.UserEntry);
    }
  }

  // Public Methods

  public void Open ()
  {
    // Because && binds tighter than ||, m_disabled is only checked for Step07_BackToCamp; Done and
    // Step11_SetupArcher open the camp regardless of it.
    if (Session.UserCurrent.TutoState == TutorialState.Done
     || Session.UserCurrent.TutoState == TutorialState.Step11_SetupArcher
     || Session.UserCurrent.TutoState == TutorialState.Step07_BackToCamp && !m_disabled)
    {
      Session.LoadUserCamp ();
    }
  }

  public GameObject m_lastUnlockButton;
  public Image m_lastUnlockImage;
  public void UpdateDisplay ()
  {
    // Without an assigned badge object, no candidate is evaluated at all.
    if (m_lastUnlockButton != null)
    {
      Sprite sprite = null;

      // Units to unlock
      for (int i = 0; i < Session.Data.m_campDataBase.m_unitCamps.Count; ++i)
      {
        CampData campData = Session.Data.m_campDataBase.m_unitCamps[i];

        // A unit is pending when the user has unlocked it but owns no camp whose Data is this
        // entry; the first such entry in database order wins.
        if (Session.UserCurrent.m_unlockedUnits.Contains (campData.m_unit)
         && Session.UserCurrent.m_camps.Find (c => c.Data == campData) == null)
        {
          sprite = campData.m_unit.m_imageFull;
          break;
        }
      }

      // Unlock squad - Turtle
      if (sprite == null)
      {
        // Indices start at the current squad count, so only slots beyond existing squads are
        // checked; e.g. 2 squads and 4 turtles unlocked checks 2 and 3, and the first not in
        // m_turtlesBuilt selects the turtle icon.
        for (int i = Session.UserCurrent.ActiveArmy.m_squads.Count; i < Session.UserCurrent.NbTurtleUnlocked; ++i)
        {
          if (!Session.UserCurrent.m_turtlesBuilt.Contains (i))
          {
            sprite = Session.Data.m_turtleIcon;
            break;
          }
        }
      }

      if (sprite == null && Session.UserCurrent.TutoShop)
      {
        sprite = Session.Data.m_heroShopIcon;
      }

      // Unlock building
      if (sprite == null)
      {
        // The forge passes -1 as the count, while storages and mines below pass how many of that
        // building the user already owns.
        bool forgeIsUnlocked = Session.UserCurrent.BuildingIsUnlocked ("forge", -1);
        if (!Session.UserCurrent.m_tutorialCompleted.Contains ("forge")
         && forgeIsUnlocked)
        {
          sprite = SpriteCollection.Get ("unlock.building.forge");
        }
      }

      // Storages
      if (sprite == null)
      {
        var storages = new System.Collections.Generic.List<Storage> ();
        // Covers every currency value from 0 through Water's numeric value, checking them in enum
        // order.
        for (int i = 0; i <= (int)CurrencyType.Water; ++i)
        {
          CurrencyType currency = (CurrencyType)i;
          storages.Clear ();

          // Count storages with given type and lvl
          for (int o = 0; o < Session.UserCurrent.m_storages.Count; ++o)
          {
            Storage storage = Session.UserCurrent.m_storages[o];
            if (storage.Data.m_currency == currency)
            {
              storages.Add (storage);
            }
          }

          // The key uses the enum name, e.g. "storage." plus the currency name, together with the
          // owned count for that currency.
          bool storageIsUnlocked = Session.UserCurrent.BuildingIsUnlocked ("storage." + currency, storages.Count);

          if (storageIsUnlocked)
          {
            // The sprite key uses the lowercased currency name; the first unlocked currency wins.
            sprite = SpriteCollection.Get ("unlock.building.storage." + currency.ToString ().ToLower ());
            break;
          }
        }
      }

      // Mines
      if (sprite == null)
      {
        var mines = new System.Collections.Generic.List<Mine> ();
        for (int i = 0; i <= (int)CurrencyType.Water; ++i)
        {
          CurrencyType currency = (CurrencyType)i;
          mines.Clear ();

          // Count mines with given type and lvl
          for (int o = 0; o < Session.UserCurrent.m_mines.Count; ++o)
          {
            Mine mine = Session.UserCurrent.m_mines [o];
            if (mine.Data.m_currency == currency)
            {
              mines.Add (mine);
            }
          }

          // Same scheme as storages, using the user's mines and the "mine." key prefix.
          bool mineIsUnlocked = Session.UserCurrent.BuildingIsUnlocked ("mine." + currency, mines.Count);

          if (mineIsUnlocked)
          {
            sprite = SpriteCollection.Get ("unlock.building.mine." + currency.ToString ().ToLower ());
            break;
          }
        }
      }
      // The badge is shown only when some candidate produced a sprite; with none, the image keeps
      // its previous sprite but is hidden.
      m_lastUnlockButton.SetActive (sprite != null);
      if (m_lastUnlockImage != null && sprite != null)
      {
        m_lastUnlockImage.sprite = sprite;
      }
    }
  }
}
