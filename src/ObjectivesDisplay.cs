/*
 * Shows one icon per battle objective, with a sprite chosen from objective counts, plus side
 * colours and a majority indicator. Init clears m_root, creates an icon and records its Animator
 * for each objective, and sets colours. It then either refreshes every icon at once or, after an
 * ended battle, resets them and reveals them one by one through a coroutine chain.
 * ObjectiveUpdateEvent triggers a full refresh, and icon animations fire only when a sprite
 * actually changes after Init has finished.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;

public class ObjectivesDisplay : MonoBehaviour
{
    public List<Animator> m_objectiveAnimators = new List<Animator>();
    public Transform m_root;
    public GameObject m_objectivePrefab;
    public Sprite m_objectivePlayer;
    public Sprite m_objectivePVE;
    public Sprite m_objectivePVP;
    public Image m_activeHalo;
    public Image m_passiveHalo;
    public BattleDisplay m_battleDisplay;
    public Animator m_animator;
    public Image m_majority;
    public Image m_majorityActive;
    public Image m_majorityPassive;

    private Color _playerColor;
    private Color _opponentColor;
    private Color _activeColor;
    private Color _passiveColor;
    /// <summary>
    /// Stays false during Init, so icons set up there change sprites without triggering animations.
    /// </summary>
    private bool _init;

    void Start()
    {
        NotificationSystem.Subscribe(this);
        Init();
    }

    // Handlers
    public void HandleEvent(ObjectiveUpdateEvent p_event)
    {
        UpdateDisplay();
    }

    // Functions
    private void Init()
    {
        // Destroy old objectives
        for (int i = 0; i < m_root.childCount; i++)
        {
            Transform child = m_root.GetChild(i);
            Destroy(child.gameObject);
        }

        // Instanciate
        for (int i = 0; i < Objective.m_allObjectives.Count; i++)
        {
            GameObject objective = (GameObject)GameObject.Instantiate(m_objectivePrefab);
            m_objectiveAnimators.Add(objective.GetComponent<Animator>());
            objective.transform.SetParent(m_root, false);
        }

        SetColors();

        // After a finished battle every icon is first set as if its player were not the victim,
        // then AnimateDisplay(0) reveals the real state; those reveals run after _init is set, so
        // they animate.
        if (BattleSystem.Status == BattleStatus.ActiveLose || BattleSystem.Status == BattleStatus.ActiveWin)
        {
            // Hide first
            for (int i = 0; i < m_root.childCount; i++)
            {
                SetSprite(i, false);
            }

            AnimateDisplay(0);
        }
        else
        {
            UpdateDisplay();
        }

        _init = true;
    }

    private void SetColors()
    {
        _playerColor = ColorPalette.Get("UnitPlayer");

        if (Session.BattleIsPVP)
        {
            _opponentColor = ColorPalette.Get("UnitPVP");
        }
        else
        {
            _opponentColor = ColorPalette.Get("UnitOpponent");
        }

        // In replay and passive states the colours swap, so the active side gets the opponent
        // colour and the passive side the player colour.
        if (Session.State == UserState.WatchingReplay || Session.State == UserState.EditingPassive || Session.State == UserState.PlayingPassive)
        {
            _activeColor = _opponentColor;
            _passiveColor = _playerColor;
        }
        else
        {
            _activeColor = _playerColor;
            _passiveColor = _opponentColor;
        }

        // The majority material receives both colours as shader properties; this runs only when
        // all three majority images are assigned.
        if (m_majority != null && m_majorityActive != null && m_majorityPassive != null)
        {
            m_majority.material.SetColor("_ActiveColor", _activeColor);
            m_majority.material.SetColor("_PassiveColor", _passiveColor);

            m_majorityActive.color = _activeColor;
            m_majorityPassive.color = _passiveColor;
        }

        if (m_activeHalo != null && m_passiveHalo != null)
        {
            m_activeHalo.color = _activeColor;
            m_passiveHalo.color = _passiveColor;
        }
    }

    /// <summary>
    /// Ends the chain once p_index reaches the icon count.
    /// </summary>
    private void AnimateDisplay(int p_index)
    {
        if (p_index < m_root.childCount)
        {
            StartCoroutine(AnimateIcon(p_index));
        }
    }

    void OnDestroy()
    {
        // Stops any pending reveal step from running after this object is gone.
        StopAllCoroutines();
    }

    private IEnumerator AnimateIcon(int p_index)
    {
        // The first icon waits 2.4 s and each following one 0.4 s; with three icons they update at
        // about 2.4, 2.8 and 3.2 s.
        if (p_index == 0)
        {
            yield return new WaitForSeconds(2.4f);
        }
        else
        {
            yield return new WaitForSeconds(0.4f);
        }
       
        UpdateObjectiveIcon(p_index);

        AnimateDisplay(p_index + 1);
    }

    private void UpdateDisplay()
    {
        for (int i = 0; i < m_root.childCount; i++)
        {
            UpdateObjectiveIcon(i);
        }

        if (m_majority != null)
        {
            // While editing the passive side the majority image is made fully opaque and no
            // comparison is made.
            if (Session.State == UserState.EditingPassive)
            {
                Color color = m_majority.color;
                color.a = 1;
                m_majority.color = color;
            }
            else
            {
                int playerDestroyed = Objective.NbObjective(ObjectiveOwner.PlayerActive);
                int opponentDestroyed = Objective.NbObjective(ObjectiveOwner.PlayerPassive);
                // Ties count as no majority: 2 objectives against 2 sets ActiveTakesAdvantage to
                // false.
                bool activePlayerHasTheMajority = playerDestroyed > opponentDestroyed;

                if (m_animator != null)
                {
                    m_animator.SetBool("ActiveTakesAdvantage", activePlayerHasTheMajority);
                }
            }
        }
    }

    private bool SetSprite(int p_index, bool p_playerIsVictim)
    {
        Transform icon = m_root.GetChild(p_index);
        Image image = icon.GetComponent<Image>();
        Sprite oldSprite = image.sprite;

        // && binds tighter than ||, so the player sprite is used when the user is Active and the
        // victim, Passive and not the victim, or is editing the passive side.
        if (p_playerIsVictim && Session.UserCurrent.Team == TeamPlayer.Active || !p_playerIsVictim && Session.UserCurrent.Team == TeamPlayer.Passive || Session.State == UserState.EditingPassive )
        {
            image.sprite = m_objectivePlayer;
        }
        else if (Session.BattleIsPVP)
        {
            image.sprite = m_objectivePVP;
        }
        else
        {
            image.sprite = m_objectivePVE;
        }

        // Sprites are compared by name to report whether the icon changed.
        return oldSprite.name != image.sprite.name;
    }
    
    private void UpdateObjectiveIcon(int p_index)
    {
        if (p_index < m_root.childCount)
        {
            // The first NbObjective(PlayerActive) icons count as active victims: with a count of 2
            // and four icons, icons 0 and 1 are true and icons 2 and 3 false.
            bool victimIsActive = p_index < Objective.NbObjective(ObjectiveOwner.PlayerActive);
            bool hasChange = SetSprite(p_index, victimIsActive);

            if (p_index < m_objectiveAnimators.Count && hasChange && _init)
            {
                // After the battle, replay and passive play use the losing animation; otherwise
                // the winning one plays a reward sound and publishes the objective index.
                if (BattleSystem.Status == BattleStatus.ActiveLose || BattleSystem.Status == BattleStatus.ActiveWin)
                {
                    if (Session.State == UserState.WatchingReplay || Session.State == UserState.PlayingPassive)
                    {
                        m_objectiveAnimators[p_index].SetTrigger("TriggerResultColorLose");
                    }
                    else
                    {
                        AudioGlobalEmitter.PostEvent("UI_Reward");

                        m_objectiveAnimators[p_index].SetTrigger("TriggerResultColorWin");
                        NotificationSystem.Publish(new BattleResultObjectiveEvent(p_index));
                    }
                }
                else
                {
                    m_objectiveAnimators[p_index].SetTrigger("TriggerChangeColor");
                }
            }
        }
    }
}
