/*
 * Fills a battle card UI with a battle's name, opponent, map, illustration, type and team flags,
 * both player icons and an unlock badge. SetBattle is the main entry point: it stores the battle,
 * sets texts, image and animation, then refreshes the badge and icons. When m_useCurrent is set,
 * Start either passes the session's current battle to SetBattle or, with no opponent army or in
 * practice, fills only the map name and icons. Between Start and OnDestroy the display listens for
 * "ChangeWinningSide" and redraws the player icons with broken variants. Update re-evaluates the
 * unlock badge every frame.
 */
using UnityEngine.UI;
using UnityEngine;
using EVDENIX.Unity;

public class BattleDisplay : MonoBehaviour 
{
	/// <summary>
	/// When true, Start fills the card from Session; otherwise it stays empty until SetBattle is
	/// called.
	/// </summary>
	public bool m_useCurrent;
    public Image m_battleTypeIcon;
    public Image m_battleTeamIcon;

	public Image m_image;
	public RectTransform m_imageTransform;
    public Sprite m_imagePlayer;
	public Sprite m_imageCampaign;
    public Sprite m_imageBossBattle;
    public Sprite m_imageBossBattleHidden;
    public Sprite m_imagePVE;

	public Text m_name;
	public Text m_opponentName;
    public Text m_mapName;

    public Image m_activePlayerIcon;
    public Image m_passivePlayerIcon;
    public Sprite m_spritePlayer;
    public Sprite m_spritePVE;
    public Sprite m_spritePVP;
    //broken
    public Sprite m_spritePlayer_broken;
    public Sprite m_spritePVE_broken;
    public Sprite m_spritePVP_broken;

    public Animator m_animator;

	/// <summary>
	/// Last battle given to SetBattle, read every frame by UpdateUnlock; stays null when Start
	/// takes the fallback branch.
	/// </summary>
	private IBattle _battle;

    public GameObject m_unlock;
    public Image m_unlockImage;

	// Use this for initialization
	public void Start () 
    {
        // Paired with the RemoveObserver call in OnDestroy.
        NotificationCenter.AddObserver("ChangeWinningSide", BreakIcon);

		if (m_useCurrent)
        {
            // The fallback branch reads Session.MapCurrent's name key without a null check and
            // never sets _battle, so the unlock badge is not shown.
            if((Session.OpponentArmyCurrent!=null)&&(!Session.Practice))
			    SetBattle(Session.BattleCurrent, false);
            else
            {
                if (m_name != null)
                    m_name.text= EVDENIX.Unity.LanguageManager.GetStringForKey(Session.MapCurrent.m_nameKey);

                UpdatePlayerIcon();
                UpdateBattleIcon();
                UpdateTeamIcon();
            }
        }
	}
    public void OnDestroy()
    {
        NotificationCenter.RemoveObserver("ChangeWinningSide", BreakIcon);
    }
    /// <summary>
    /// Campaign, RaidPVE and ConquestPVE get the skull flag and every other type gets the pvp flag.
    /// It reads Session.BattleCurrent rather than _battle, so a card for another battle still shows
    /// the session battle's flag.
    /// </summary>
    private void UpdateTeamIcon()
    {
        if ((m_battleTeamIcon != null) && (Session.BattleCurrent != null))
        {
            BattleType type = Session.BattleCurrent.GetBattleType();
            if ((type == BattleType.Campaign) || (type == BattleType.RaidPVE) || (type == BattleType.ConquestPVE))
                m_battleTeamIcon.sprite =  SpriteCollection.Get("teamflag.skull");
            else
                m_battleTeamIcon.sprite =  SpriteCollection.Get("teamflag.pvp");
        }
    }

    /// <summary>
    /// Same type-to-sprite mapping as UpdateTeamIcon, applied to the type icon and also based on
    /// Session.BattleCurrent.
    /// </summary>
    private void UpdateBattleIcon()
    {
        if ((m_battleTypeIcon != null) && (Session.BattleCurrent != null))
        {
            BattleType type = Session.BattleCurrent.GetBattleType();
            if ((type == BattleType.Campaign) || (type == BattleType.ConquestPVE) || (type == BattleType.RaidPVE))
                m_battleTypeIcon.sprite = SpriteCollection.Get("teamflag.skull");
            else
                m_battleTypeIcon.sprite = SpriteCollection.Get("teamflag.pvp");
        }
    }

    /// <summary>
    /// Picks each icon from the session role. The passive icon uses the player sprite when the user
    /// is in a passive role (replay, editing passive, playing passive) outside practice. The active
    /// icon uses it only while PlayingActive. Otherwise each icon uses the PVP or PVE sprite
    /// depending on Session.BattleIsPVP. Each flag switches its icon to the _broken variant.
    /// </summary>
    private void UpdatePlayerIcon(bool p_activeIsBroken = false, bool p_passiveIsBroken = false)
    {
        //passive
        if (m_passivePlayerIcon != null)
        {
            if ((!Session.Practice) && ((Session.State == UserState.WatchingReplay) || (Session.State == UserState.EditingPassive) || (Session.State == UserState.PlayingPassive)))
                m_passivePlayerIcon.sprite = p_passiveIsBroken ? m_spritePlayer_broken : m_spritePlayer;
            else if (Session.BattleIsPVP)
                m_passivePlayerIcon.sprite = p_passiveIsBroken ? m_spritePVP_broken : m_spritePVP;
            else
                m_passivePlayerIcon.sprite = p_passiveIsBroken ? m_spritePVE_broken : m_spritePVE;
        }
        
        //active
        if (m_activePlayerIcon != null)
        {
            if (Session.State == UserState.PlayingActive)
                m_activePlayerIcon.sprite = p_activeIsBroken ? m_spritePlayer_broken: m_spritePlayer;
            else if (Session.BattleIsPVP)
                m_activePlayerIcon.sprite = p_activeIsBroken ? m_spritePVP_broken : m_spritePVP;
            else
                m_activePlayerIcon.sprite = p_activeIsBroken ? m_spritePVE_broken : m_spritePVE;
        }
    }


    /// <summary>
    /// Example: active 3 and passive 2 objectives gives activeWillLose true, so the active icon
    /// stays whole and the passive one breaks. With 2 and 2 the flag is false, so the active icon
    /// breaks instead. The parameter is optional so the method can also be called directly.
    /// </summary>
    public void BreakIcon(Notification p_notification = null)
    {
        var activeRemainingTurret = Objective.NbObjective(ObjectiveOwner.PlayerActive);
        var passiveRemainingTurret = Objective.NbObjective(ObjectiveOwner.PlayerPassive);
        bool activeWillLose = activeRemainingTurret > passiveRemainingTurret;

        UpdatePlayerIcon(!activeWillLose, activeWillLose);
    }

	/// <summary>
	/// A null battle skips texts, image and animator, but the four refresh calls at the end still
	/// run.
	/// </summary>
	public void SetBattle(IBattle p_battle, bool p_aboveClouds = false, bool p_isNew = false, bool p_isOld = false)
	{
		_battle = p_battle;

		if (_battle != null)
		{
			if (m_name != null)
                m_name.text = p_aboveClouds || p_isOld ? string.Empty : _battle.GetName();

			BattleType type = _battle.GetBattleType();
            
            if (m_opponentName != null)
                m_opponentName.text = _battle.GetOpponentName();

            if (m_mapName != null)
                m_mapName.text = _battle.GetMapName();

			if (m_image != null && m_imageTransform != null)
			{
				// Player and the default PVE case sit at (0, 12) with scale 1. Campaign is shifted
				// 7 units right and scaled to 1.3.
				if (type == BattleType.Player)
				{
					m_image.sprite = m_imagePlayer;
					m_imageTransform.localPosition = new Vector3(0f, 12f, 0f);
					m_imageTransform.localScale = new Vector3(1f, 1f, 1f);
				}
				else if(type==BattleType.Campaign)
				{
					m_image.sprite = m_imageCampaign;

                    CampaignStage campStage = _battle as CampaignStage;
                    if (campStage != null)
                    {
                        // A stage with m_masterlockLevel above 0 shows the boss image. The hidden
                        // variant is used unless it is the same object as Session.CampaignCurrent.
                        if (campStage.m_masterlockLevel > 0)
                        {
                            m_image.sprite = m_imageBossBattle;
                            if (campStage != Session.CampaignCurrent)
                                m_image.sprite = m_imageBossBattleHidden;
                        }
                    }

					m_imageTransform.localPosition = new Vector3(7f, 12f, 0f);
					m_imageTransform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
				}
				else
				{
					m_image.sprite = m_imagePVE;

					m_imageTransform.localPosition = new Vector3(0f, 12f, 0f);
					m_imageTransform.localScale = new Vector3(1f, 1f, 1f);
				}
			}

			// The animator is only enabled here, never disabled. If both flags are set,
			// Disappear_old is played after Appear_new.
			if (m_animator != null)
			{
				if (p_isNew)
				{
					m_animator.enabled = true;
					m_animator.Play("Appear_new");
				}
				if (p_isOld)
				{
					m_animator.enabled = true;
					m_animator.Play("Disappear_old");
				}
			}
		}

        UpdateUnlock();
        UpdatePlayerIcon();
        UpdateBattleIcon();
        UpdateTeamIcon();
	}

    /// <summary>
    /// Only campaign stages not currently held in WorldMapPopup.BattleToConfirm can show the badge.
    /// The first match wins, in this order: turtle, hero shop, unit, hero, then a building sprite
    /// keyed "unlock.building." plus the building name.
    /// </summary>
    private void UpdateUnlock()
    {
        if (_battle != null && m_unlock != null)
        {
            bool unlockItem = false;
            if (_battle.GetBattleType() == BattleType.Campaign && WorldMapPopup.BattleToConfirm != _battle)
            {
                // Relies on every Campaign-typed battle being a CampaignStage.
                CampaignStage stage = (CampaignStage)_battle;
                if (stage.Data.m_unlockTurtle)
                {
                    unlockItem = true;
                    m_unlockImage.sprite = Session.Data.m_turtleIcon;
                }
                else if (stage.Data.m_unlockHeroShop)
                {
                    unlockItem = true;
                    m_unlockImage.sprite = Session.Data.m_heroShopIcon;
                }
                else if (stage.Data.m_unlockUnit != null)
                {
                    m_unlockImage.sprite = stage.Data.m_unlockUnit.m_imageFull;
                    unlockItem = true;
                }
                else if (stage.Data.m_unlockHero != null)
                {
                    m_unlockImage.sprite = stage.Data.m_unlockHero.m_iconHead;
                    unlockItem = true;
                }
                else if (!string.IsNullOrEmpty(stage.Data.m_unlockBuilding))
                {
                    m_unlockImage.sprite = SpriteCollection.Get("unlock.building." + stage.Data.m_unlockBuilding);
                    unlockItem = true;
                }
            }

            // SetActive is only called when the state changes, which avoids a call every frame.
            if (m_unlock.activeSelf != unlockItem)
            {
                m_unlock.SetActive(unlockItem);
            }
        }
    }

    /// <summary>
    /// Polls every frame so the badge follows changes to BattleToConfirm and to the stage data.
    /// </summary>
    void Update()
    {
        UpdateUnlock();
    }
}
