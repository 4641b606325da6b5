/*
 * Connects a scene object to SequenceSystem. On Awake it picks an owner GameObject and an
 * Animator, then plays m_sequenceBase. Trigger plays m_sequence, and TriggerSequence plays any
 * sequence with m_targets passed in the context. On destroy the owner's agent is removed. Awake
 * must run first, because it sets _owner and _transform, which every play call uses.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class SequencePlayer : MonoBehaviour
{
    public SequenceData m_sequenceBase;
    public SequenceData m_sequence;
    public Animator m_animator;
    private bool _triggered;
    public bool m_repeatable;
    public GameObject m_prefabOwner;
    public GameObject m_owner;
    private GameObject _owner;
    private Transform _transform;
    public List<GameObject> m_targets = new List<GameObject>();
    void Awake()
    {
        // Owner priority: the assigned m_owner, then a new instance of m_prefabOwner, then this
        // GameObject.
        if (m_owner != null)
        {
            _owner = m_owner;
            _transform = _owner.transform;
        }
        else if (m_prefabOwner != null)
        {
           _owner = Instantiate(m_prefabOwner);
            _transform = _owner.transform;
            // Passing false to SetParent keeps the prefab's local position, rotation and scale
            // relative to this object instead of its world placement.
            _transform.SetParent(transform, false);
        }
        else
        {
            _owner = gameObject;
            _transform = transform;
        }
        if (m_animator == null)
        {
            // If no animator is assigned, the first Animator found on the owner or its children is
            // used. The result may still be null.
            m_animator = _owner.GetComponentInChildren<Animator>();
        }
        if (m_sequenceBase != null)
        {
            SequenceSystem.PlaySequence(m_sequenceBase, null,_owner, _transform, m_animator);
        }
    }
    public void Trigger()
    {
        // m_sequence plays once unless m_repeatable is set. _triggered is set only when m_sequence
        // is assigned, so calls made while it is null do not use up the single play.
        if (!_triggered || m_repeatable)
        {
            if (m_sequence != null)
            {
                _triggered = true;
                if (m_sequence != null)
                {
                    SequenceSystem.PlaySequence(m_sequence, null, _owner, _transform, m_animator);
                }
            }
        }
    }
    public void TriggerSequence(SequenceData p_sequence)
    {
        if (p_sequence != null)
        {
            Dictionary<string, object> context = new Dictionary<string, object>();
            // Targets are added under SequenceSystem.kTargets only when the list is non-empty. The
            // list is passed by reference, not copied.
            if (m_targets.Count > 0)
            {
                context.Add(SequenceSystem.kTargets, m_targets);
            }
            // The passed sequence plays regardless of whether m_sequence is assigned.
            if (p_sequence != null)
            {
                SequenceSystem.PlaySequence(p_sequence, context, _owner, _transform, m_animator);
            }
        }
    }
    void OnDestroy()
    {
        // Removes the agent keyed by the owner. When the owner is an instantiated prefab or
        // m_owner, that object itself stays in the scene.
        SequenceSystem.Remove(_owner);
    }
}
