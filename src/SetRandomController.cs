/*
 * On Awake, assigns a randomly chosen override controller to this object's Animator; the int
 * Random.Range excludes the array length.
 */
using UnityEngine;

public class SetRandomController : MonoBehaviour {

    public AnimatorOverrideController[] m_controllers;

    private Animator _animator;

    void Awake()
    {
        _animator = transform.GetComponent<Animator>();
        _animator.runtimeAnimatorController = m_controllers[Random.Range(0, m_controllers.Length)];
    }
}
