/*
 * Drives a unit's Animator from game state and turns gameplay animation requests into animator
 * calls. FixedUpdate and Update push movement, targeting and speed parameters, and they spawn,
 * play or stop a ground particle effect on mud and quicksand. TriggerAnim is the entry point for
 * requests. It applies some animations to the Animator at once and queues attacks, hurts,
 * knockbacks, deaths, get-ups and invokes as CommandUnitAnimation objects through CommandSystem.
 * ExecuteAnim takes the same animation, index and rotation values those commands are built with
 * and applies them to the Animator. Init assigns the Animator, and each method that uses the
 * Animator skips its work while it is null.
 */
using UnityEngine;
using System.Collections.Generic;



public class UnitAnimation : MonoBehaviour
{
	
    // REFERENCES
	public Unit m_unit;
    
    /// <summary>
    /// Found among the children of the object passed to Init. Every method that drives it checks it
    /// for null first.
    /// </summary>
    public Animator m_animator;
	
	/// <summary>
	/// Instantiated at most once per component: the first time the unit stands on mud or quicksand
	/// while its group is not immune to terrain.
	/// </summary>
	public GameObject m_mudPrefab;
	/// <summary>
	/// The particle system inside the spawned mud instance. It is reused afterwards, played while
	/// the unit is on mud or quicksand and stopped in other areas.
	/// </summary>
	private ParticleSystem _mudParticles;
	/// <summary>
	/// Smoothed value sent as the valueTarget animator float. During battle it eases toward the
	/// clamped targeting mode.
	/// </summary>
	private float       _valueTarget;
    /// <summary>
    /// Set only by Init, and only outside active editing. While it is false, Update never writes
    /// valueTarget.
    /// </summary>
    private bool        _updateValueTarget = false;
    
    /// <summary>
    /// When true, FixedUpdate and Update stop driving animator parameters and particles.
    /// ExecuteAnim and TriggerAnim do not check it.
    /// </summary>
    public bool         m_disableAnimation = false;

    /// <summary>
    /// Outside active editing this enables target blending and schedules TriggerAnimIdle by name
    /// through InvokeRepeating. The first delay and the repeat interval are each drawn once between
    /// 5 and 50 seconds, so one unit may idle every 12 seconds and another every 40. Renaming
    /// TriggerAnimIdle breaks that string lookup.
    /// </summary>
    public void Init(GameObject p_gameObject)
    {
        m_animator = p_gameObject.GetComponentInChildren<Animator>();
		
		if (Session.State != UserState.EditingActive)
		{
			_updateValueTarget = true;
			InvokeRepeating("TriggerAnimIdle", Random.Range(5.0f, 50.0f), Random.Range(5.0f, 50.0f));
		}
    }

    void FixedUpdate()
    {
        if (m_animator != null && m_animator.gameObject.activeInHierarchy && m_unit != null && !m_disableAnimation)
        {
            m_animator.SetBool("isMoving", m_unit.m_move.IsMoving);
			
			// Sends the raw targeting mode integer as indexTarget, unlike the clamped float that
			// Update blends.
			if(Session.State != UserState.EditingActive && m_unit.m_targeting != null)
				m_animator.SetInteger("indexTarget", m_unit.m_targeting.TargetingMode);
        }
    }

    void Update()
    {
        if(m_unit != null && m_animator != null && m_animator.gameObject.activeInHierarchy && !m_disableAnimation)
        {
			if(_updateValueTarget)
			{
				if (BattleSystem.Status == BattleStatus.InBattle && m_unit.m_targeting != null)
				{
					// Lerp with t = deltaTime closes a fraction of the remaining gap each frame.
					// Going from 0 toward 1 at 50 frames per second, the value is 0.02 after one
					// frame and about 0.33 after 20. Clamping maps any mode above 1 to 1.
					_valueTarget = Mathf.Lerp(_valueTarget, Mathf.Clamp(m_unit.m_targeting.TargetingMode, 0.0f, 1.0f), Time.deltaTime);
					m_animator.SetFloat("valueTarget", _valueTarget);
				}
				else
				{
					// Outside battle the parameter snaps to 0 without easing. _valueTarget keeps
					// its last value and resumes easing from there when a battle starts.
					m_animator.SetFloat("valueTarget", 0.0f);
				}
			}
			
			float valueSpeedAttackCoef = 0.0f;

			// A unit sprints while attacking, or when it is mounted and has detected a unit on its
			// way. Both cases need targeting data.
			bool sprint = m_unit.m_targeting != null && (
													(m_unit.m_targeting.TargetingMode == (int)UnitMode.Attacking) ||
													(m_unit.m_targeting.UnitDetectedOnMyWay && m_unit.HasFlag(UnitFlag.Mounted)));
			
            // The 0.5 bonus also applies whenever no battle is running. Example: a terrain
            // coefficient of 0.7 plus 0.5 gives a speed modifier of 1.2; without the bonus it
            // stays 0.7.
            if (BattleSystem.Status == BattleStatus.NoBattle || sprint)
            {
                valueSpeedAttackCoef = 0.5f;
            }

			float valueSpeedTerrainCoef = m_unit.m_mapArea.Area.m_moveAnimCoef;

			// Groups flagged immune to terrain play at the neutral rate of 1.0, whatever the
			// area's coefficient.
			if(m_unit.m_group != null && m_unit.m_group.HasFlag(UnitFlag.ImmuneToTerrain))
				valueSpeedTerrainCoef = 1.0f;

			m_animator.SetFloat("valueSpeedModifier", valueSpeedTerrainCoef + valueSpeedAttackCoef);

			if(m_unit.m_mapArea.Area.m_ID == MapAreaID.Mud || m_unit.m_mapArea.Area.m_ID == MapAreaID.Quicksand)
			{
				// Immunity is read from the group, not the unit, so a unit without a group is
				// never treated as immune here.
				if(m_unit.m_group == null || !m_unit.m_group.HasFlag(UnitFlag.ImmuneToTerrain))
				{
					if(_mudParticles != null)
					{
						if(!_mudParticles.isPlaying)
							_mudParticles.Play();
					}
					else
					{
						// Created lazily and parented to the unit's Root FX slot with
						// worldPositionStays false, so it sits at the slot's origin and follows
						// the unit.
						GameObject mud = Instantiate(m_mudPrefab, Vector3.zero, Quaternion.identity) as GameObject;
						mud.transform.SetParent(FxSlot.FindSlot(m_unit.m_transform.gameObject, FxSlotName.Root).transform, false);
						_mudParticles = mud.GetComponentInChildren<ParticleSystem>();
						// The darker quicksand tint is set only when the system is first created.
						if(m_unit.m_mapArea.Area.m_ID == MapAreaID.Quicksand)
						{
							_mudParticles.startColor = new Color(0.33f, 0.23f, 0.21f, 1.0f);
						}
					}
					// Returning here skips the Stop below. That Stop runs for every other area and
					// for immune groups.
					return;
				}
			}

			if(_mudParticles != null && _mudParticles.isPlaying)
			{
				_mudParticles.Stop();
			}
        }
    }

	/// <summary>
	/// Called by name from InvokeRepeating. It passes a null dictionary, which the Idle case never
	/// reads.
	/// </summary>
	private void TriggerAnimIdle()
	{
		TriggerAnim(UnitAnim.Idle, null);
	}
    
    /// <summary>
    /// Applies an animation to the Animator without the replay, life or death checks that
    /// TriggerAnim makes. p_index selects a variant, and p_rotation is an Euler rotation that only
    /// the knock cases use; both match what TriggerAnim puts into CommandUnitAnimation. Frozen and
    /// Unfrozen do nothing here because TriggerAnim drives them directly, and animations without a
    /// case are ignored.
    /// </summary>
    public void ExecuteAnim(UnitAnim p_anim, int p_index, Vector3 p_rotation)
    {
        if(m_unit != null && m_animator != null)
        {
            switch(p_anim)
            {
                case UnitAnim.Frozen:
                {
                }
                break;

                case UnitAnim.Unfrozen:
                {
                }
                break;

                case UnitAnim.AttackClose:
                {
                    m_animator.SetTrigger("triggerAttackClose");
                }
                break;

                case UnitAnim.AttackRange:
                {
                    m_animator.SetTrigger("triggerAttackRange");
                }
                break;

                case UnitAnim.Hurt:
                {
					// Checked when the animation is applied as well as when it is queued, so no
					// hurt reaction plays over a knocked-down pose.
					if(!m_unit.HasFlag(UnitFlag.KnockedDown))
					{
						m_animator.SetInteger("indexHurt", p_index);
						m_animator.SetTrigger("triggerHurt");
					}
                }
                break;

                case UnitAnim.KnockedDown:
                {
					// Orient unit on the good direction
					if(m_unit.m_unitData.m_canRotate)
						m_unit.m_transform.rotation = Quaternion.Euler(p_rotation);
                    // The variant index is set before the zero-length CrossFade, so it is already
                    // in place when the state is entered at once.
                    m_animator.SetInteger("indexKnockedDown", p_index);
                    m_animator.CrossFade("KnockedDown", 0.0f);
                }
                break;

                case UnitAnim.Knocked:
                {
					// Orient unit on the good direction
					if(m_unit.m_unitData.m_canRotate)
						m_unit.m_transform.rotation = Quaternion.Euler(p_rotation);
                    m_animator.CrossFade("Knocked", 0.0f);
                }
                break;

                case UnitAnim.Die:
                {
                    m_animator.SetInteger("indexDie", p_index);
                    m_animator.CrossFade("Die", 0.0f);
                }
                break;

                case UnitAnim.GetUp:
                {
                    m_animator.SetTrigger("triggerGetUp");
                }
                break;

                case UnitAnim.Invoke:
                {
                    m_animator.SetTrigger("triggerInvoke");
                }
                break;
            }
        }
    }
    
    /// <summary>
    /// Nothing runs during replays or without a unit and an Animator. Die is always accepted; every
    /// other animation also needs life data and a unit not flagged dead. Attacks, Hurt, the knock
    /// cases, Die, GetUp and Invoke are queued as commands, and the rest change the Animator
    /// immediately.
    /// </summary>
    public void TriggerAnim(UnitAnim p_anim, Dictionary<string, object> p_dictionary)
    {
		if(Session.State != UserState.WatchingReplay && m_unit != null && m_animator != null && (p_anim == UnitAnim.Die || (m_unit.m_life != null && !m_unit.HasFlag(UnitFlag.Dead))))
        {
            switch(p_anim)
            {
                case UnitAnim.Idle:
                {
					// Random idle event
					if(BattleSystem.Status != BattleStatus.InBattle)
					{
						// Idle events fire only outside battle, each with a random variant index.
						m_animator.SetInteger("indexIdleEvent", Random.Range(0, Session.Data.m_animIdleCount - 1));
						m_animator.SetTrigger("triggerIdleEvent");
					}
                }
                break;

                case UnitAnim.AttackClose:
                {
                    CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, 0, Vector3.zero));
                }
                break;

                case UnitAnim.AttackRange:
                {
                    CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, 0, Vector3.zero));
                }
                break;

                case UnitAnim.Hurt:
                {
					if(!m_unit.HasFlag(UnitFlag.KnockedDown))
					{
						// Queued with a random hurt variant, and only while the unit is not
						// knocked down.
						CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, Random.Range(0, Session.Data.m_animHurtCount - 1), Vector3.zero));
					}
                }
                break;

                case UnitAnim.KnockedDown:
                case UnitAnim.Knocked:
                {
			        // Takes the source position from the dictionary when it is present; otherwise
			        // it uses the unit's own position.
			        Vector3 source = m_unit.m_transform.position;
		            if (p_dictionary.ContainsKey(SequenceSystem.kSourcePos))
					{
		                source = (Vector3)p_dictionary[SequenceSystem.kSourcePos];
					}
					
					// Points from the source to the unit, flattened to the ground plane so that
					// only yaw counts.
					Vector3 direction = (m_unit.m_transform.position) - source;
					direction.y = 0;

					// Determine direction
					int indexKnockedDown = 0;
					float angle = SignedAngle(direction.normalized, m_unit.m_transform.forward.normalized);
					
					Vector3 targetRotation = Quaternion.LookRotation(direction).eulerAngles;
					targetRotation.x = 0;
					targetRotation.z = 0;

					// Beyond 90 degrees either way the unit faces the source, so variant 2 is
					// chosen and the rotation is turned 180 degrees back toward it. Example: with
					// the source straight ahead, the angle is near 180, giving index 2 and the
					// unit looking at the source. A hit from behind gives an angle near 0, index 0
					// and the unit facing the push direction.
					if (angle < -90.0f || angle > 90.0f)
					{
						indexKnockedDown = 2;
						targetRotation.y += 180.0f;
					}
					
					// Set knocked down animation and orientation
					CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, indexKnockedDown, targetRotation));
                }
                break;

                case UnitAnim.Die:
                {
			        Vector3 source = (Vector3) p_dictionary[SequenceSystem.kSourcePos];
                    Vector3 direction = m_unit.m_transform.position - source;
					direction.y = 0;
					
					// Picks a die variant by quadrant of the signed angle. Within 45 degrees
					// either side gives 0, -135 to -45 gives 1, 45 to 135 gives 3, and beyond 135
					// either side gives 2. Example: -90 selects 1 and 170 selects 2. Only the
					// index is sent; the rotation is zero.
					int indexDie = 0;
					float angle = SignedAngle(direction.normalized, m_unit.m_transform.forward.normalized);
			       
					if (angle <= -45.0f && angle >= -135.0f)
					{
						indexDie = 1;
					}
					else if (angle >= 45.0f && angle <= 135.0f)
					{
						indexDie = 3;
					}
					else if (angle < -135.0f || angle > 135.0f)
					{
						indexDie = 2;
					}
					
                    CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, UnitAnim.Die, indexDie, Vector3.zero));
                }
                break;

                case UnitAnim.GetUp:
                {
                    CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, 0, Vector3.zero));
                }
                break;

                case UnitAnim.LieDown:
                {
					// Lying and sitting are held by a bool, so WakeUp and StandUp only clear it.
					// The pose state itself is entered directly with a zero-length CrossFade.
					m_animator.CrossFade("LieDown", 0.0f);
					m_animator.SetBool("isLying", true);
                }
                break;

                case UnitAnim.WakeUp:
                {
					m_animator.SetBool("isLying", false);
                }
                break;

                case UnitAnim.SitDown:
                {
					m_animator.CrossFade("SitDown", 0.0f);
					m_animator.SetBool("isSitting", true);
                }
                break;

                case UnitAnim.StandUp:
                {
					m_animator.SetBool("isSitting", false);
                }
                break;

                case UnitAnim.Yell:
                {
					m_animator.CrossFade("Yell", 0.0f);
                }
                break;

                case UnitAnim.Talk:
                {
					// Chooses a random talk variant before jumping into the Talk state.
					m_animator.SetInteger("indexTalk", Random.Range(0, Session.Data.m_animTalkCount - 1));
					m_animator.CrossFade("Talk", 0.0f);
                }
                break;

                case UnitAnim.TrainingPickArow:
                {
					m_animator.CrossFade("TrainingPickArow", 0.0f);
                }
                break;

                case UnitAnim.TrainingFireArow:
                {
					m_animator.CrossFade("TrainingFireArow", 0.0f);
                }
                break;

                case UnitAnim.Jump:
                {
					m_animator.CrossFade("JumpStart", 0.0f);
                }
                break;
				
                case UnitAnim.Land:
                {
					m_animator.SetTrigger("triggerLand");
                }
                break;

                case UnitAnim.Frozen:
                {
					m_animator.CrossFade("Frozen", 0.0f);
                }
                break;

                case UnitAnim.Unfrozen:
                {
					m_animator.SetTrigger("triggerUnfrozen");
                }
                break;

                case UnitAnim.Invoke:
                {
					CommandSystem.AddCommand(new CommandUnitAnimation(m_unit.m_id, p_anim, 0, Vector3.zero));
                }
                break;
            }
        }
    }


	/// <summary>
	/// Returns Vector3.Angle, from 0 to 180, with the sign of the cross product's y, giving -180 to
	/// 180 around the vertical axis. Mathf.Sign returns 1 for 0, so opposite vectors give 180 and
	/// never -180.
	/// </summary>
	private float SignedAngle(Vector3 a, Vector3 b)
	{
		float angle = Vector3.Angle(a, b);
		return angle * Mathf.Sign(Vector3.Cross(a,b).y);
	}
}
