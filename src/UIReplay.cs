/*
 * Plays the replay effect animation when the session is in PlayingPassive state, and otherwise
 * hides this object.
 */
using UnityEngine;

public class UIReplay : MonoBehaviour 
{
	Animator _animator;

	void Start ()
	{
		if ( Session.State == UserState.PlayingPassive )
		{
			_animator = GetComponent <Animator> ();
			if ( _animator != null )
			{
				_animator.SetTrigger ("TriggerReplayEffect");
			}
		}
		else
		{
            gameObject.SetActive(false);
		}
    }
}
