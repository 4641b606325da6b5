/*
 * Drives the Animator's look-at IK on each IK pass. When the unit's targeting has a target in base
 * mode, the character looks at that target's position. Otherwise the look-at weight is set to
 * zero.
 */
using UnityEngine;

public class SetIK : MonoBehaviour
{
    private Animator _animator;
    public bool m_enableLookAt = true;

    public float m_weight = 1;
    public float m_bodyWeight = 0.5f;
    public float m_headWeight = 1;
    public float m_eyesWeight = 0;
    public float m_clampWeight = 0.5f;

    public Unit m_unit;

    private void Start()
    {
        _animator = transform.GetComponent<Animator>();    
    }

    private void OnAnimatorIK()
    {
        if (_animator != null && m_unit.m_targeting != null && m_enableLookAt)
        {
            if (m_unit.m_targeting.HasTarget && m_unit.m_targeting.TargetingMode == (int)UnitMode.Base)
            {
                m_weight = 1;
                _animator.SetLookAtPosition(m_unit.m_targeting.UnitTargeted.m_transform.position);
            }
            else
            {
                m_weight = 0;
            }

            // Runs in both branches, so a lost target fades the look-at out each pass while the
            // body, head, eyes and clamp weights stay as set.
            _animator.SetLookAtWeight(m_weight, m_bodyWeight, m_headWeight, m_eyesWeight, m_clampWeight);
        }
    }
}
