/*
 * Starts playback of the assigned Replay through Session.LoadReplay when the object is clicked.
 */
using UnityEngine;

public class OpenReplay : MonoBehaviour
{
	private Replay	replay;

	public void SetReplay(Replay replay_)
	{
		replay = replay_;
	}

	void OnClick ()
	{
		Session.LoadReplay (replay, false);
	}
}
