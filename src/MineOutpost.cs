/*
 * Sets up an outpost's mine marker. It shows the level of the outpost mine on the current map,
 * allows clicking only outside battle, and opens the upgrade popup while editing passively.
 */
using UnityEngine;
public class MineOutpost : MonoBehaviour
{


	#region Variables

	public UpgradeDisplay m_upgradeDisplay;
	public Collider m_collider;

	#endregion
	

    void Start()
    {
        // The collider is clickable only when there is no current battle.
        m_collider.enabled = Session.BattleCurrent == null;
        int level = 0;
        // The level is read outside battle or in the listed battle types. Otherwise, or when no
        // outpost mine exists for the map, it stays 0.
        if (Session.BattleCurrent == null || Session.BattleCurrent.GetBattleType() == BattleType.ConquestPVE || Session.BattleCurrent.GetBattleType() == BattleType.ConquestPVP || Session.BattleCurrent.GetBattleType() == BattleType.PVEPassive)
        {
            Outpost outpost = StagesContainer.Outposts.Find(delegate(Outpost o) { return o.Data.m_map == Session.MapCurrent; });
            if (outpost != null && outpost.Mine != null)
            {
                level = outpost.Mine.EvolutionCurrent.m_upgrade.m_level;
            }
        }

        if (m_upgradeDisplay != null)
        {
            m_upgradeDisplay.SetLevel(level, false);
        }

        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        SequencePlayer[] uis = GetComponentsInChildren<SequencePlayer>();
        foreach (SequencePlayer ui in uis)
        {
            // Child sequence players are visible only in the passive editing state.
            ui.gameObject.SetActive(Session.State == UserState.EditingPassive);
        }
    }

	#region Other methods

    public void Upgrade()
    {
        if (Session.UserCurrent.TutoState == TutorialState.Done && Session.State == UserState.EditingPassive)
        {
            GameObject prefab = Resources.Load("UIPopupUpgradeMine") as GameObject;
            if (prefab != null)
            {
                GameObject popupObj = Instantiate(prefab);
                // Unlike the mine slot popup, this popup is shown without a mine being set.
                PopupSystem.ShowPopup(popupObj, BlurMode.NoBlur, true);
            }
        }
    }
	#endregion
}
