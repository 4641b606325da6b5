/*
 * Capture points for a battle. Each Objective joins a static registry on Start. During battle,
 * every frame it checks which teams have capturing units inside its radius. An ownership change is
 * not applied directly: a CommandObjective is queued, and when that command executes, UpdateOwner
 * finds the objective by id and SetOwner publishes an ObjectiveUpdateEvent and refreshes the
 * display. Commands round-trip through a dictionary holding the id and the owner name.
 */
#pragma warning disable 0168
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CommandObjective : ICommand
{
	#region Variables

    private ObjectiveOwner m_owner;
    /// <summary>
    /// The value -1 marks a command built without data. Execute then does nothing.
    /// </summary>
    private int m_objectiveId = -1;

	#endregion

	#region Constructor

	public CommandObjective()
	{
	}

    public CommandObjective(int p_objectiveId, ObjectiveOwner p_owner)
    {
        m_objectiveId = p_objectiveId;
        m_owner = p_owner;
    }

	#endregion

	#region ICommand implementation

    public void Execute()
    {
        if (m_objectiveId != -1)
        {
            Objective.UpdateOwner(m_objectiveId, m_owner);
        }
    }

    public string GetType()
    {
        return "CommandObjective";
    }

    public Dictionary<string, object> GetData()
    {
        // The owner is stored as its enum name so LoadData can parse it back.
        Dictionary<string, object> dic = new Dictionary<string, object>() 
            { 
                { "id", m_objectiveId }, 
                { "owner", m_owner.ToString() } 
            };
        return dic;
    }

    public void LoadData(Dictionary<string, object> p_dic)
    {
        string owner = p_dic["owner"] as string;
        // Enum.Parse throws when the name is not an ObjectiveOwner member, and the cast throws
        // when the owner entry is not a string.
        m_owner = (ObjectiveOwner)System.Enum.Parse(typeof(ObjectiveOwner), owner);
        // The id is read through its string form, so a boxed integer or a numeric string both
        // parse.
        m_objectiveId = int.Parse(p_dic["id"].ToString());
    }

	#endregion
}

public class ObjectiveUpdateEvent
{
    public ObjectiveOwner m_owner;
    public int m_id;

    public ObjectiveUpdateEvent(int p_id, ObjectiveOwner p_owner)
    {
        m_owner = p_owner;
        m_id = p_id;
    }
}


public class Objective : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Commands find objectives by this id. With duplicate ids, only the first registered one is
    /// updated.
    /// </summary>
    public int m_id = 0;
    /// <summary>
    /// A unit counts as inside when its distance is strictly below this radius. The same radius is
    /// used by Near and drawn as a gizmo.
    /// </summary>
    public float m_radius;
    
    [HideInInspector]
    public ObjectiveOwner m_owner;

    [HideInInspector]
    public Transform m_transform = null;

    public ObjectiveDisplay m_objectiveDisplay = null;

    #endregion

    #region Static variables

    /// <summary>
    /// The list is shared by all instances. It is filled in Start and emptied in OnDestroy, so an
    /// objective is absent before its Start runs.
    /// </summary>
    public static List<Objective> m_allObjectives = new List<Objective>();

    #endregion

    #region Unity methods

    void Awake()
    {
        m_transform = transform;
    }

    void Start()
    {
        NotificationSystem.Subscribe(this, false);
        m_allObjectives.Add(this);

        StartCoroutine(InitDisplay());
    }

    IEnumerator InitDisplay()
    {
        // The lookup of the display child waits until the end of the frame.
        yield return new WaitForEndOfFrame();

        m_objectiveDisplay = m_transform.GetComponentInChildren<ObjectiveDisplay>();
        UpdateDisplay();
    }

    void OnDestroy()
    {
        m_allObjectives.Remove(this);
        StopAllCoroutines();
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Returns the first registered objective whose radius contains the point, in registration
    /// order, or null when none does.
    /// </summary>
    public static Objective Near(Vector3 p_pos)
    {
        Objective objectiveNear = null;
        for (int i = 0; i < m_allObjectives.Count; i++)
        {
            Objective objective = m_allObjectives[i];
            if (Vector3.Distance(p_pos, objective.m_transform.position) < objective.m_radius)
            {
                objectiveNear = objective;
                break;
            }
        }
        return objectiveNear;
    }

    public static int NbObjective(ObjectiveOwner p_owner)
    {
        int nb = 0;
        for (int i = 0; i < m_allObjectives.Count; i++)
        {
            Objective objective = m_allObjectives[i];
            if (objective.m_owner == p_owner)
            {
                nb++;
            }
        }
        return nb;
    }

    public static void UpdateOwner(int p_id, ObjectiveOwner p_newOwner)
    {
        // Only the first objective with this id is updated. The change is not forced, so
        // SetOwner's battle-status check still applies.
        Objective objective = m_allObjectives.Find(delegate(Objective o) { return o.m_id == p_id; });
        if (objective != null)
        {
            objective.SetOwner(p_newOwner, false);
        }
    }

    #endregion

    #region Other methods

    void Update()
    {
        UpdateObjectiveOwner();

        // Focus is only driven during tutorial steps other than Done and Step02. It applies once
        // under a third of the map time is left. Example: a map time of 180 with 59 left gives
        // 0.328, so focus is set.
        if (m_objectiveDisplay != null && Session.UserCurrent.TutoState != TutorialState.Done && Session.UserCurrent.TutoState != TutorialState.Step02_CampaignHero)
        {
            if (Session.State == UserState.PlayingActive)
            {
                if ((TimerSystem.TimeLeft / Session.MapCurrent.m_time) < 0.33f)
                {
                    m_objectiveDisplay.Focus(BattleSystem.Status == BattleStatus.InBattle && m_owner == ObjectiveOwner.PlayerPassive);
                }
            }
        }
    }

    public void UpdateObjectiveOwner()
    {
        if (Session.State == UserState.PlayingActive || Session.State == UserState.PlayingPassive)
        {
            if(BattleSystem.Status == BattleStatus.InBattle)
            {
                // The current owner is kept when the point is empty or contested.
                ObjectiveOwner newOwner = m_owner;
                bool activeInside = false;
                bool opponentInside = false;
                for (int i = 0; i < Group.m_allGroups.Count; i++)
                {
                    Group group = Group.m_allGroups[i];
                    // Because && binds tighter than ||, a group is scanned only if its team has
                    // not already been found inside.
                    if (!opponentInside && group.m_team == TeamPlayer.OpponentPassive || !activeInside && group.m_team == TeamPlayer.Active)
                    {
                        for (int j = 0; j < group.m_units.Count; j++)
                        {
                            Unit unit = group.m_units[j];
                            if (unit.m_transform != null && unit.CanCaptureObjective)
                            {
                                float distance = Vector3.Distance(unit.m_transform.position, m_transform.position);
                                if (distance < m_radius)
                                {
                                    if (group.m_team == TeamPlayer.OpponentPassive)
                                        opponentInside = true;
                                    if (group.m_team == TeamPlayer.Active)
                                        activeInside = true;
                                    // One unit in range is enough for its team, so the rest of the
                                    // group is skipped.
                                    break;
                                }
                            }
                        }
                    }

                    // Once both teams are inside the point is contested, so scanning the remaining
                    // groups is skipped.
                    if (activeInside && opponentInside)
                    {
                        break;
                    }
                }

                if (activeInside && !opponentInside)
                {
                    newOwner = ObjectiveOwner.PlayerActive;
                }
                else if(!activeInside && opponentInside)
                {
                    newOwner = ObjectiveOwner.PlayerPassive;
                }

                if (m_owner != newOwner)
                {
                    // The change goes through the command queue, so it takes effect when the
                    // command executes rather than on this frame.
                    CommandSystem.AddCommand(new CommandObjective(m_id, newOwner));
                }
            }
        }        
    }

    void SetOwner(ObjectiveOwner p_newOwner, bool p_force)
    {
        // A change is applied when forced, during a replay, or while the active side has neither
        // won nor lost. Setting the same owner publishes nothing.
        bool enable = p_force || ((Session.State == UserState.WatchingReplay) || (BattleSystem.Status != BattleStatus.ActiveLose && BattleSystem.Status != BattleStatus.ActiveWin));
        if (enable && m_owner != p_newOwner)
        {
            m_owner = p_newOwner;
            NotificationSystem.Publish(new ObjectiveUpdateEvent(m_id, m_owner));

            UpdateDisplay();
        }
    }

    public void UpdateDisplay()
    {
        if (m_objectiveDisplay != null)
        {
            m_objectiveDisplay.UpdateDisplay(m_owner);
        }
    }

    public void HandleEvent(BattleEndEvent p_event)
    {
        // When the battle ends by fleeing, the passive player is forced to take the objective
        // whatever the battle status.
        if (p_event.m_result.m_flee)
        {
            SetOwner(ObjectiveOwner.PlayerPassive, true);
        }

        // Glow is shown when the objective ends with the winning side: active on an active win,
        // passive on an active loss.
        if ((m_owner == ObjectiveOwner.PlayerActive && p_event.m_result.m_status == BattleStatus.ActiveWin) || (m_owner == ObjectiveOwner.PlayerPassive && p_event.m_result.m_status == BattleStatus.ActiveLose))
        {
            if (m_objectiveDisplay != null)
            {
                m_objectiveDisplay.Glow(true);
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, m_radius);
    }

    public void ForceFocus()
    {
        if (m_objectiveDisplay != null)
        {
            // This applies the same focus rule as Update, without the tutorial and timer checks.
            m_objectiveDisplay.Focus(BattleSystem.Status == BattleStatus.InBattle && m_owner == ObjectiveOwner.PlayerPassive);
        }
    }

    #endregion
}
