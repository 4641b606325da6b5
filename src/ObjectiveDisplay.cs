/*
 * Renders an objective's ownership. Renderer, crystal material, particles and end effect all take
 * the same color: the player's color when the owner is on the current user's team, otherwise a PVP
 * or opponent color. The Animator handles the activation effect and glow.
 */
using UnityEngine;

public class ObjectiveDisplay : MonoBehaviour
{
    #region Variables

    public GameObject m_focus = null;

    public SpriteRenderer m_renderer;

    public MeshRenderer m_crystalRenderer = null;

    public SpriteRenderer m_endEffect = null;

    public ParticleSystem m_particles;

    private Animator _animator;

    #endregion

    #region Unity methods

    void Awake()
    {
        _animator = transform.GetComponent<Animator>();
    }

    #endregion

    #region Other methods

    public void UpdateDisplay(ObjectiveOwner p_owner)
    {
        // Active ownership matches a user on the Active team, and passive ownership matches a user
        // on the OpponentPassive team. Any other pair uses the opponent colors.
        if ((p_owner == ObjectiveOwner.PlayerActive && Session.UserCurrent.Team == TeamPlayer.Active) || (p_owner == ObjectiveOwner.PlayerPassive && Session.UserCurrent.Team == TeamPlayer.OpponentPassive))
        {
            m_renderer.color = ColorPalette.Get("ObjectivePlayer");
            if (m_crystalRenderer != null)
                m_crystalRenderer.material.SetColor("_ArmyColor", m_renderer.color);
        }
        else
        {            
            if (Session.BattleIsPVP)
                m_renderer.color = ColorPalette.Get("ObjectivePVP");
            else
                m_renderer.color = ColorPalette.Get("ObjectiveOpponent");

            if (m_crystalRenderer != null)
                m_crystalRenderer.material.SetColor("_ArmyColor", m_renderer.color);
        }

        // The particles and end effect copy the renderer color chosen above. The activation
        // trigger fires on every refresh, including the first one from Objective.InitDisplay.
        m_particles.startColor = m_renderer.color;
        m_endEffect.color = m_renderer.color;
        _animator.SetTrigger("TriggerActivationEffect");
    }

    public void Glow(bool p_enable)
    {
        if (p_enable)
        {
            // The glow is kept as an animator bool, so it stays on until Glow(false) is called.
            _animator.SetBool("IsActivated", true);
        }
        else
        {
            _animator.SetBool("IsActivated", false);
        }
    }

    public void Focus(bool p_enable)
    {
        if (m_focus != null)
        {
            m_focus.SetActive(p_enable);
        }
    }

    #endregion
}
