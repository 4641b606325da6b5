/* 
 * This class defines a unit instance, that is a unit instantiated on map or for a battle or a training

 * I separated the classes Unit and UnitData because 
 * a unit on the map won't influence the other 
 * and you don't want to manipulate an unit data.
 */

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Unit
{
	/// <summary>
	/// Every constructed unit is added here once; its position plus one becomes m_id, so ids start
	/// at 1 and are unique only while units are never removed from this list.
	/// </summary>
	public static List<Unit> m_allUnits = new List<Unit> ();//list of all the units on the map
	/// <summary>
	/// Pool of inactive model instances per prefab, filled by Preload and drained by Preloaded, one
	/// instance taken per new unit model.
	/// </summary>
	public static Dictionary<GameObject, List<GameObject>> m_preloaded = new Dictionary<GameObject, List<GameObject>>();//list of all the units
	private static Transform _unitGlobalRoot;//the root of any unit
	/// <summary>
	/// Created lazily on first access, and recreated if the "Units" object has been destroyed,
	/// since a destroyed Unity object compares equal to null.
	/// </summary>
	public static Transform UnitGlobalRoot
	{
		get
		{
			if (_unitGlobalRoot == null)
			{
				GameObject unitGlobalRoot = new GameObject ("Units");
				_unitGlobalRoot = unitGlobalRoot.transform;
			}
			
			return _unitGlobalRoot;
		}
		
	}

	public UnitData m_unitData;//related UnitData
	public VariableBundle m_variableBundle;//bundle esilt from the unit data

	//game objet infos
	public Transform m_transform;//transform of this unit
	public GameObject m_model;//model of the unit

	public int m_id;
	public int m_idOwner;
	public TeamPlayer m_team;

	public Group m_group;//the group of the unit in charge of him
	public UnitAnimation m_animation;//unit animation management
	public UnitMove m_move;//unit move management
	public UnitLife m_life;//unit animation life
	public UnitTargeting m_targeting;//unit targeting management
	public UnitSelection m_selection;
	public UnitAI m_ai;//unit ai management (decides wether the the unit has to move or attack)
	public UnitMapArea m_mapArea;
	public ColorTeam m_teamColor;
	public UnitAdaptativeCollider m_adaptativeCollider;
	public UnitFlag _flag = UnitFlag.None;

	//constructor

	/// <summary>
	/// Constructor of unit
	/// </summary>
	/// <param name="p_unitData">related &lt;UnitData&gt;</param>
	/// <param name="p_position">position in world</param>
	/// <param name="p_team">team</param>
	/// <param name="p_training">true if the unit is in a training, display the rookie -> unit sequence</param>
	public Unit(UnitData p_unitData, Vector3 p_position, TeamPlayer p_team, bool p_training, bool p_mounted = false)
	{
		m_unitData = p_unitData;
		m_team = p_team;

		// The second argument is true for any unit not on the current user's team, so the bundle
		// fetched can differ for friendly and enemy units.
		VariableBundle bundle = UnitsBundleManager.GetUnitBundle(p_unitData.m_nameKey, m_team != Session.UserCurrent.Team);
		// The unit gets its own copy so that changing defaults below, such as the mounted speed,
		// does not alter the shared bundle.
		m_variableBundle = new VariableBundle();
		m_variableBundle.InitWithBundle(bundle);

		//instantiate the game object
		GameObject unit = GameObject.Instantiate (Prefabs.UnitRoot, Vector3.zero, Quaternion.identity) as GameObject;
		unit.name = m_unitData.m_nameKey;
		unit.transform.SetParent (UnitGlobalRoot);
		m_transform = unit.transform;
		m_transform.position = p_position;
		m_transform.rotation = Quaternion.Euler (0, 135, 0);

		NavMeshAgent agent = unit.GetComponent<NavMeshAgent> ();
		if (agent != null)
		{
			// The agent stays off for units without navmesh and, for non-passive teams, while the
			// battle is still waiting for landing.
			agent.enabled = p_unitData.m_useNavMesh && (m_team == TeamPlayer.Passive || (BattleSystem.Status != BattleStatus.WaitingLanding));
		}

		// A mounted unit takes the horseman's move speed as its default, and keeps its own speed
		// if that bundle or variable is missing.
		if(p_mounted)
		{
			VariableBundle horseBundle = UnitsBundleManager.GetUnitBundle("unit.horseman.name", m_team != Session.UserCurrent.Team);
			if(horseBundle != null)
			{
				VariableFloat speed = horseBundle.Get("move.speed") as VariableFloat;
				if(speed != null)
				{
					m_variableBundle.SetDefaultValue("move.speed", speed.m_defaultValue);
				}
			}
		}

		//select a random model and create the game object for it
		UpdateModel (p_unitData,p_team, p_mounted);

		// The Contains check guards the list against a second add of the same unit, so its id is
		// set only once.
		if (!m_allUnits.Contains (this)) {
			m_allUnits.Add (this);
			m_id = m_allUnits.Count;
		}

		//get the scripts
		m_ai = m_transform.GetComponent<UnitAI> ();
		m_animation = m_transform.GetComponent<UnitAnimation> ();
		m_targeting = m_transform.GetComponent<UnitTargeting> ();
		m_life = m_transform.GetComponent<UnitLife> ();
		m_move = m_transform.GetComponent<UnitMove> ();
		m_mapArea = m_transform.GetComponent<UnitMapArea> ();
		m_selection = m_transform.GetComponent<UnitSelection> ();
		m_adaptativeCollider = m_transform.GetComponent<UnitAdaptativeCollider> ();

		//give it as a reference for their functions
		m_selection.m_unit = this;
		m_ai.m_unit = this;
		m_animation.m_unit = this;
		m_targeting.m_unit = this;
		m_life.m_unit = this;
		m_move.m_unit = this;
		m_mapArea.m_unit = this;

		//initialize the scripts
		m_move.EnableOrientation(p_unitData.m_canRotate);
		m_selection.Init ();
		m_move.Init ();
		m_life.Init ();
		m_animation.Init (m_model);//pass the model to the animator
		m_adaptativeCollider.Init (this, m_model);

		//create color team
		m_teamColor = m_transform.GetComponent<ColorTeam> ();
		string colorKey = null;
		if(p_training)
		{
			colorKey = "UnitRookie";
		}
		else
		{
			colorKey = ColorKeyTeam();
		}
		m_teamColor.UpdateDisplay (m_team, colorKey, false, false);

		// Default flags are added one by one through AddFlag, so each one that is not already set
		// publishes its own UnitFlagUpdateEvent.
		for(int i = 0; i < m_unitData.m_defaultFlags.Count; i++)
		{
			UnitFlag flag = m_unitData.m_defaultFlags[i];
			AddFlag(flag);
		}

		//call the sequence passed as parameters
		for(int i=0;i<m_unitData.m_additionalSequences.Count;i++)
		{
			SequenceData sequence = m_unitData.m_additionalSequences[i];

			SequenceSystem.PlaySequence(sequence, null, this,m_transform, m_animation.m_animator);
		}

		for(int i = 0; i < Session.Data.m_sequencesCommon.Count; i++)
		{
			SequenceData sequence = Session.Data.m_sequencesCommon[i];
			
			SequenceSystem.PlaySequence(sequence, null, this,m_transform, m_animation.m_animator);
		}

		if (p_training) 
		{
			if(m_unitData.m_isHero)
			{
				if(Session.Data.m_sequenceNewHero != null)
				{
					SequenceSystem.PlaySequence(Session.Data.m_sequenceNewHero,this);
				}
			}
			else
			{
				if(Session.Data.m_sequenceNewRookie != null)
				{
					SequenceSystem.PlaySequence(Session.Data.m_sequenceNewRookie,this);
				}
			}
		}
	}

	public bool HasAttackRange
	{
		get
		{
			// Ranged attack needs a ranged sequence and no AttackRangeDisabled flag; AttackRange
			// below falls back to close range under the same flag.
			return m_unitData.m_actionRanged != null && !HasFlag(UnitFlag.AttackRangeDisabled);
		}
	}

	public float AttackRange
	{
		get
		{
			if(m_unitData.m_attackRangedType == AttackRangedType.Short && !HasFlag(UnitFlag.AttackRangeDisabled))
			{
				return Session.Data.m_rangeShortCombat;
			}

			if(m_unitData.m_attackRangedType == AttackRangedType.Long && !HasFlag(UnitFlag.AttackRangeDisabled))
			{
				return Session.Data.m_rangeLongCombat;
			}

			// Returned when the ranged type is neither Short nor Long, or when ranged attack is
			// disabled.
			return m_unitData.m_actionCloseRange;
		}
	}

	public bool HasFlag(UnitFlag p_flag)
	{
		// True if any bit of p_flag is set, so a combined mask such as Dead|Frozen tests for any
		// one of them, not all.
		bool val = (_flag & p_flag) > 0;
		return val; 
	}

	/// <summary>
	/// Publishes an event only when the flag was not set before; RemoveFlag publishes nothing.
	/// </summary>
	public void AddFlag(UnitFlag p_flag)
	{
		if (!HasFlag (p_flag)) 
		{
			_flag |= p_flag;
			NotificationSystem.Publish (new UnitFlagUpdateEvent (p_flag));
		
		}
	}

	public void RemoveFlag(UnitFlag p_flag)
	{
		if(HasFlag(p_flag))
		{
			_flag &= ~p_flag;
		}
	}

	public string ColorKeyTeam()
	{
		string colorKey;
		if(Session.UserCurrent.Team == m_team)
		{
			colorKey = "UnitPlayer";
		}
		else if(Session.BattleIsPVP)
		{
			colorKey = "UnitPVP";
		}
		else
		{
			colorKey = "UnitOpponent";
		}

		return colorKey;
	}

	/// <summary>
	/// Initializes the model displayed 
	/// </summary>
	/// <param name="p_unitData">related &lt;UnitData&gt;</param>
	/// <param name="p_team">team of the unit</param>
	private void UpdateModel(UnitData p_unitData, TeamPlayer p_team, bool p_mounted = false)
	{

		GameObject prefab;

		// Mounted models apply only to heroes while playing or watching a replay; opponent models
		// only in active PVE play for units not on the user's team.
		if ((Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive || Session.State == UserState.WatchingReplay)
		   && p_unitData.m_isHero && p_mounted)
		{
			// Random.Range with int bounds excludes the upper bound, so any index of the list can
			// be picked; an empty list throws here.
			prefab = p_unitData.m_modelMounted[UnityEngine.Random.Range (0, p_unitData.m_modelMounted.Count)];
			AddFlag(UnitFlag.Mounted);
		} 
		else if (Session.State == UserState.PlayingActive && Session.PVEStageDataCurrent != null && Session.UserCurrent.Team != p_team) 
		{
			prefab = p_unitData.m_model_opp [UnityEngine.Random.Range (0, p_unitData.m_model_opp.Count)];
			RemoveFlag(UnitFlag.Mounted);
		} 
		else 
		{
			prefab = p_unitData.m_model [UnityEngine.Random.Range (0, p_unitData.m_model.Count)];
			RemoveFlag(UnitFlag.Mounted);
		}

		// A pooled instance is reused when one is available; otherwise a fresh instance of the
		// prefab is made.
		m_model = Preloaded (prefab);
		if(m_model == null)
		{
			m_model = GameObject.Instantiate(prefab,Vector3.zero, Quaternion.identity) as GameObject;
		}
		// worldPositionStays false keeps the model at the unit's origin instead of its own world
		// position.
		m_model.transform.SetParent (m_transform, false);
		m_model.transform.localScale = new Vector3 (p_unitData.m_modelScale, p_unitData.m_modelScale, p_unitData.m_modelScale);
		m_model.layer = LayerMask.NameToLayer ("Unit");
	}

	private GameObject Preloaded(GameObject p_prefab)
	{
		GameObject g = null;
		if (m_preloaded.ContainsKey (p_prefab)) 
		{
			IList lst = m_preloaded[p_prefab];
			if (lst != null && lst.Count > 0)
			{
				g = lst[0] as GameObject;
				g.SetActive(true);
				g.transform.localPosition = Vector3.zero;
				g.transform.localRotation = Quaternion.identity;
				lst.RemoveAt(0);
			}
		}
		return g;
	}

	/// <summary>
	/// Each call adds a single inactive instance, whatever p_number is.
	/// </summary>
	public static void Preload(GameObject p_prefab, int p_number)
	{
		if (p_prefab != null)
		{
			if(!m_preloaded.ContainsKey(p_prefab))
				m_preloaded.Add(p_prefab, new List<GameObject>());
			List<GameObject> lst = m_preloaded[p_prefab];
			GameObject g = GameObject.Instantiate (p_prefab, Vector3.zero, Quaternion.identity) as GameObject;
			g.SetActive(false);
			lst.Add(g);
		}
	}

	//change the model, destroy current model, new model, replay animator and sequence
	public void SwitchModel(UnitData p_unitData)
	{
		GameObject.Destroy(m_model);
		// Called without p_mounted, so the switched model is never the mounted one and the Mounted
		// flag is cleared.
		UpdateModel(p_unitData,m_team);
		m_animation.Init( m_model );
		m_adaptativeCollider.Init (this, m_model);
		// The new animator must be bound to the sequences again, since the old model and its
		// animator were destroyed.
		SequenceSystem.Bind (this,m_transform, m_animation.m_animator);
	}
	
	//destructor that free any reference on the unit so that he can be destroyed by the garbage collector
	~Unit()
	{
		// Runs on the garbage collector's finaliser thread, not the Unity main thread.
		SequenceSystem.Remove(this);
	}

	public bool IsAggressive
	{
		get
		{
			if (Session.State != UserState.EditingActive && Session.State != UserState.EditingPassive) 
			{
				// Group AI decides aggressiveness first; the unit's own targeting is only used
				// when there is no group AI. Always false while editing.
				if (m_group != null && m_group.m_ai != null) 
				{
					return m_group.m_ai.IsAggressive;
				}
			
				if (m_targeting != null) 
				{
					return m_targeting.IsAggressive;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Invisible units, through their own flag or their group's, are detected only if invisibility
	/// is ignored, the observer is itself invisible or can detect invisibility, or the unit is
	/// frozen. Dead units are never detectable.
	/// </summary>
	public bool CanBeDetected(Unit p_unit, bool p_ignoreInvisibility = false)
	{

		bool x = true;
		bool bInvisible = (m_group != null && m_group.HasFlag(UnitFlag.Invisibility)) || HasFlag(UnitFlag.Invisibility);
		bool bFrozen = HasFlag(UnitFlag.Frozen);
		bool bInvisibleOther = p_unit != null && ((p_unit.m_group != null && p_unit.m_group.HasFlag(UnitFlag.Invisibility)) || p_unit.HasFlag(UnitFlag.Invisibility));
		bool bDetectInvisibleOther = p_unit != null && p_unit.HasFlag(UnitFlag.CanDetectInvisibility);
		return !HasFlag(UnitFlag.Dead) && (!bInvisible || p_ignoreInvisibility || bInvisibleOther || bDetectInvisibleOther || bFrozen == x);
	}

	//return if this unit can capture objectives
	public bool CanCaptureObjective
	{
		get
		{
			// False if either Dead or UnableToCapture is set, given the any-bit test in HasFlag.
			bool capturable = !HasFlag(UnitFlag.Dead|UnitFlag.UnableToCapture);
			return capturable;
		}
	}

	//can the unit move ?
	public bool CanMove
	{
		get
		{
			//no if it's dead or has some debuff
			bool move = !HasFlag(UnitFlag.Dead
			                     |UnitFlag.KnockedDown
			                     |UnitFlag.Rooted
			                     |UnitFlag.Frozen
			                     |UnitFlag.TrainingEnd
			                     |UnitFlag.Invoke
			                     );
			
			return move;
		}
	}

	//can the unit act ?
	public bool CanAct
	{
		get
		{
			bool act = !HasFlag(UnitFlag.Dead|UnitFlag.KnockedDown|UnitFlag.Frozen|UnitFlag.Invoke);
			
			return act;
		}
	}

	public int Armor
	{
		get
		{
			int armor = UnitData.ComputedVariableInt(m_variableBundle, "armor");
			return armor;
		}
	}

	public float AggroRange
	{
		get
		{
			float aggroActive = Session.Data.m_rangeAggroActive;
			if(m_team == TeamPlayer.Passive)
			{
				aggroActive = Session.Data.m_rangeAggroPassive;
			}

			// Any positive override replaces the range for both teams, not only for passive units.
			if(m_unitData != null && m_unitData.m_rangeAggroPassiveOverride > 0)
			{
				aggroActive = m_unitData.m_rangeAggroPassiveOverride;
			}

			return aggroActive;
		}
	}

	public float ChargeRange
	{
		get
		{
			// Example: aggro range 10 with detour added distance 2 gives a charge range of 12.
			return AggroRange + Session.Data.m_rangeDetourAddedDistance;
		}
	}
}
