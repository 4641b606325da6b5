/*
 * Tracks a unit's hit points and shield charges and turns incoming hits into queued life-change
 * commands. When a change is applied, it plays a hurt or death sequence. Init reads hp and shield
 * from the unit's variable bundle and builds the floating life bar. ApplyDamage reduces a hit by
 * armor, applies the frozen bonus and shield, and hands the result to RegisterLifeModification,
 * which queues a CommandUnitLife. ApplyLifeModification changes the stored life, refreshes the bar
 * and routes to ActionHurt or ActionDie. Battle start and end notifications reach the HandleEvent
 * overloads after Awake subscribes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitLife : MonoBehaviour
{
    public Unit m_unit;

    /// <summary>
    /// Current hit points, set from the computed "hp" variable in Init and clamped to 0 once the
    /// unit dies.
    /// </summary>
    private int _lifeCurrent;
    /// <summary>
    /// Remaining shield charges; each charge cancels one whole damage hit in ApplyDamage, whatever
    /// its size. Stays 0 when the bundle has no "shield" variable.
    /// </summary>
    private int _shieldCurrent;

    public GameObject m_lifeBarPrefab;
    /// <summary>
    /// Created lazily by InitLifeBar and reused if Init runs again; null for units that show no
    /// bar.
    /// </summary>
    public LifeBarDisplay _lifeBarDisplay;

    public void Awake()
    {
        // Subscribing here lets the notification system deliver battle start and end events to the
        // HandleEvent overloads.
        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(BattleStartEvent p_event)
    {
        if (_lifeBarDisplay != null)
        {
            _lifeBarDisplay.UpdateDisplay(_lifeCurrent);
        }
    }

    public void HandleEvent(BattleEndEvent p_event)
    {
        // Units that cannot act are left untouched by the end-of-battle cleanup.
        if (!m_unit.CanAct)
        {
            return;
        }
        if (BattleSystem.Status != BattleStatus.ActiveWin && BattleSystem.Status != BattleStatus.ActiveLose)
        {
            return;
        }
        // True when the battle was won from this unit's side: an ActiveWin for the Active team or
        // an ActiveLose for the Passive team.
        bool battleWon = (BattleSystem.Status == BattleStatus.ActiveWin && m_unit.m_team == TeamPlayer.Active) ||
                         (BattleSystem.Status == BattleStatus.ActiveLose && m_unit.m_team == TeamPlayer.Passive);

        // Killing of non winning team if DeathDefeatDisabled is not up
        if (!battleWon && !m_unit.HasFlag(UnitFlag.DeathDefeatDisabled))
        {
            // Only neutral units, or Active-team units during a replay, are killed here; losing
            // Passive units are not.
            if (m_unit.m_team == TeamPlayer.None || (m_unit.m_team == TeamPlayer.Active && Session.State == UserState.WatchingReplay))
            {
                ActionDie(EffectTag.Normal, Vector3.zero);
            }
        }
    }

    public void Init()
    {
        // Hit points come from the computed variable rather than the raw bundle entry.
        _lifeCurrent = UnitData.ComputedVariableInt(m_unit.m_variableBundle, "hp");
        VariableInt shield = m_unit.m_variableBundle.Get("shield") as VariableInt;

        if (shield != null)
        {
            _shieldCurrent = shield.Value;
        }
        // Life must be set before the bar is built, since the bar is initialised with
        // _lifeCurrent.
        InitLifeBar();
    }

    void InitLifeBar()
    {
        // No bar is created in editing states.
        if (Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive
            || Session.State == UserState.WatchingReplay)
        {
            if (m_unit != null && m_lifeBarPrefab != null)
            {
                if (m_unit.m_unitData.m_isHero || m_unit.m_unitData.m_displayLifeBar)
                {
                    // The bar is attached to the model's Custom4 effect slot; without that slot no
                    // bar is shown.
                    Transform lifeBarPosition = FxSlot.FindSlot(m_unit.m_model, FxSlotName.Custom4);

                    if (lifeBarPosition != null)
                    {
                        if (_lifeBarDisplay == null)
                        {
                            GameObject hpBarPrefab = m_lifeBarPrefab;

                            // Units whose name key contains "skulltitan" use a separate bar prefab
                            // loaded from Resources instead of m_lifeBarPrefab.
                            if (m_unit.m_unitData.m_nameKey.Contains("skulltitan"))
                            {
                                hpBarPrefab = Resources.Load<GameObject>("HPBarTitan");
                            }

                            GameObject hpBarInstance = Instantiate(hpBarPrefab) as GameObject;
                            // Passing false keeps the prefab's local transform, so the bar sits
                            // relative to the slot instead of keeping its world position.
                            hpBarInstance.transform.SetParent(lifeBarPosition, false);
                            _lifeBarDisplay = hpBarInstance.GetComponent<LifeBarDisplay>();
                        }

                        if (_lifeBarDisplay != null)
                        {
                            _lifeBarDisplay.Init(_lifeCurrent, m_unit);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Negative p_impact is damage and positive is healing; healing and zero skip all reductions.
    /// Example: a -10 hit on a unit with armor 4 becomes -6; with armor 12 it would become +2, so
    /// it is replaced by the negated minimum damage.
    /// </summary>
    public void ApplyDamage(int p_impact, bool p_ignoreArmor, EffectTag p_tag, Vector3 p_pos)
    {
        int impact = p_impact;
        if (impact < 0)
        {
            // Impact < 0 = damage
            if (!p_ignoreArmor)
            {
                // Compute reduction based on armor
                impact = impact + m_unit.Armor;

                if (impact >= 0)
                {
                    // Armor can weaken a hit but never cancel or reverse it.
                    impact = -Session.Data.m_minimumDamage;
                }

                // Compute damage bonus for PRIESTESS
                if (m_unit.HasFlag(UnitFlag.Frozen))
                {
                    float frozenDamageCoef = Session.Data.m_frozenDamageCoef;
                    // The coefficient is looked up in the priestess bundle; the second argument is
                    // true when the frozen unit is not on the current user's team.
                    VariableBundle unitBundle = UnitsBundleManager.GetUnitBundle("unit.priestess.name", m_unit.m_team != Session.UserCurrent.Team);

                    if (unitBundle != null)
                    {
                        VariableFloat frozenDamageCoefVariable = unitBundle.Get("coef.damage.frozen") as VariableFloat;

                        if (frozenDamageCoefVariable != null)
                        {
                            frozenDamageCoef = frozenDamageCoefVariable.Value;
                        }
                        // Only applied when the priestess bundle exists; the Session.Data
                        // coefficient is just the fallback for a missing variable. The cast
                        // truncates toward zero, e.g. -6 × 1.25 = -7.5 gives -7.
                        impact = (int)(impact * frozenDamageCoef);
                    }
                }
            }

            // A shield charge absorbs the whole hit, even one that ignored armor; the zero
            // modification is still registered.
            if (_shieldCurrent > 0)
            {
                _shieldCurrent--;
                impact = 0;
            }
        }
        RegisterLifeModification(impact, p_tag, p_pos);
    }

    /// <summary>
    /// Queues the change through the command system instead of applying it here; nothing is queued
    /// for a dead unit.
    /// </summary>
    public void RegisterLifeModification(int p_modification, EffectTag p_tag, Vector3 p_sourcePos)
    {
        if (!m_unit.HasFlag(UnitFlag.Dead))
        {
            // Add modification command for unit
            CommandSystem.AddCommand(new CommandUnitLife(m_unit.m_id, p_modification, p_tag, p_sourcePos));
        }
    }

    /// <summary>
    /// Performs the actual life change; a dead unit ignores further modifications.
    /// </summary>
    public void ApplyLifeModification(int p_modification, EffectTag p_tag, Vector3 p_sourcePos)
    {
        if (m_unit != null)
        {
            if (!m_unit.HasFlag(UnitFlag.Dead))
            {
                // Apply the modification
                _lifeCurrent += p_modification;

                if (_lifeBarDisplay != null)
                {
                    // The bar receives the new value before it is clamped to zero below.
                    _lifeBarDisplay.UpdateDisplay(_lifeCurrent);
                }

                // If hit
                if (p_modification < 0)
                {
                    // If DEAD
                    if (_lifeCurrent <= 0)
                    {
                        // ActionDie sets the Dead flag, which blocks later modifications, before
                        // life is clamped to 0.
                        ActionDie(p_tag, p_sourcePos);
                        _lifeCurrent = 0;
                    }
                    else
                    {
                        ActionHurt(p_tag, p_sourcePos);
                    }

                    // Remove invisibility if unit was invisible.
                    if (m_unit.m_group != null)
                    {
                        // Any damage, lethal or not, breaks the group's invisibility; the sound
                        // plays only when the squad has a hero.
                        if (m_unit.m_group.HasFlag(UnitFlag.Invisibility))
                        {
                            if (m_unit.m_group.m_squad.m_hero != null)
                            {
								AudioGlobalEmitter.PostEvent("Hero_WitchSpecial", m_unit.m_transform.gameObject);
                            }
                            m_unit.m_group.RemoveFlag(UnitFlag.Invisibility);
                        }
                        if (_lifeCurrent <= 0)
                        {
                            // A dead unit leaves its group only after the invisibility check has
                            // run on that group.
                            m_unit.m_group.RemoveUnit(m_unit);
                        }
                    }
                }
            }
        }
    }

    void ActionHurt(EffectTag p_tag, Vector3 p_sourcePos)
    {
        // The session-wide hurt sequence is the default; a unit-specific one replaces it.
        SequenceData hurtSequence = Session.Data.m_sequenceHurt;

        // If specific sequence for this unit
        if (m_unit.m_unitData.m_specificHurtSequence != null)
        {
            hurtSequence = m_unit.m_unitData.m_specificHurtSequence;
        }

        if (hurtSequence != null)
        {
            // Dictionnary of variables
            Dictionary<string, object> vars = new Dictionary<string, object>();

            // Add variables
            vars.Add("EffectTag", p_tag);
            // The effect tag and source position reach the sequence as named variables.
            vars.Add(SequenceSystem.kSourcePos, p_sourcePos);

            SequenceSystem.PlaySequence(hurtSequence, vars, m_unit, m_unit.m_transform, m_unit.m_animation.m_animator);
        }
    }

    public void ActionDie(EffectTag p_tag, Vector3 p_sourcePos)
    {
        // The guard makes repeated calls harmless: the death event is published and the sequence
        // played once.
        if (!m_unit.HasFlag(UnitFlag.Dead))
        {
            // Add dead Flag
            m_unit.AddFlag(UnitFlag.Dead);
            // Published after the Dead flag is added, so listeners already see the unit as dead.
            NotificationSystem.Publish(new UnitDieEvent(m_unit));

            SequenceData dyingSequence = Session.Data.m_sequenceDie;

            // If specific sequence for this unit
            if (m_unit.m_unitData.m_specificDieSequence != null)
            {
                dyingSequence = m_unit.m_unitData.m_specificDieSequence;
            }

            if (dyingSequence != null)
            {
                // Dictionnary of variables
                Dictionary<string, object> vars = new Dictionary<string, object>();

                // Add variables
                vars.Add("EffectTag", p_tag);
                vars.Add(SequenceSystem.kSourcePos, p_sourcePos);

                SequenceSystem.PlaySequence(dyingSequence, vars, m_unit, m_unit.m_transform, m_unit.m_animation.m_animator);
            }
        }
    }
}
