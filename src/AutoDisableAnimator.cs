/*
 * Caches the Animator in Start so DisableAnimator can switch it off.
 */
using UnityEngine;

public class AutoDisableAnimator : MonoBehaviour
{
	private Animator _animator;

	void Start()
	{
		_animator = transform.GetComponent<Animator>();
	}

	void DisableAnimator()
	{
		_animator.enabled = false;
	}
}
