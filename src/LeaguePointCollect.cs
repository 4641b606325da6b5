using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class LeaguePointCollectEvent
{
	public Vector3 m_position;

	public LeaguePointCollectEvent(Vector3 p_position)
	{
		m_position = p_position;
	}
}

/// <summary>
/// Animates a single league point flying to its counter icon for each LeaguePointCollectEvent.
/// </summary>
public class LeaguePointCollect : MonoBehaviour {

	/// <summary>
	/// The animation curve played when freemium is collected (animating the freemium from it's original to final position
	/// </summary>
	public AnimationCurve m_animationCurve;    
	
	/// <summary>
	/// The prefab for the freemium coin (should have a MoveToTarget script attached)
	/// </summary>
	public GameObject m_prefab;

	/// <summary>
	/// The reference for the league point icon ar the top of the screen, used as a placeholder
	/// </summary>
	public Transform m_leaguePoint;
	
	/// <summary>
	/// The visual animator that should be played alongside m_animationCurve
	/// </summary>
	public Animator m_animator;

	/// <summary>
	/// The time of the animation in second
	/// </summary>
	public float m_time = 0.8f;	

	// Play the sound once instead of once per particle during the animation
	bool _collectSound = false;
	
	void Start ()
	{
		NotificationSystem.Subscribe(this);
	}
	
	#region EventManagement
	
	public void HandleEvent(LeaguePointCollectEvent p_event)
	{
		StartCollect(p_event.m_position);
	}
	
	#endregion EventManagement
	/// <summary>
	/// Starts the animation of a league point flying to the league point icon
	/// </summary>
	/// <param name="p_pos">Position the point starts from</param>
	private void StartCollect(Vector3 p_pos)
	{

		// Many events arriving within m_time play the sound once. The flag resets when any glow
		// coroutine ends.
		if (_collectSound == false)
		{
			AudioGlobalEmitter.PostEvent("UI_Jade");
			_collectSound = true;
		}

		if(m_prefab != null && m_leaguePoint != null)
		{
			GameObject p_go = GameObject.Instantiate(m_prefab) as GameObject;
			p_go.transform.SetParent(this.transform, false);
			p_go.transform.position = p_pos;
			p_go.GetComponent<MoveToTarget>().MoveToPosition(m_leaguePoint.position, m_time, m_animationCurve);			

			StartCoroutine(TriggerGlowAnim());
		}
	}

	/// <summary>
	/// Stops pending glow coroutines so they do not touch the animator after destruction.
	/// </summary>
	void OnDestroy()
	{
		StopAllCoroutines();
	}	
	
	/// <summary>
	/// Routine that awaits for particles to reach the league point icon and start the associated animation
	/// </summary>
	/// <returns>The routine.</returns>
	IEnumerator TriggerGlowAnim()
	{
		yield return new WaitForSeconds(m_time);
		if(m_animator != null)
		{
			m_animator.SetTrigger("TriggerGlow");
		}
		_collectSound = false;
	}
}
