/*
 * A single persistent MonoBehaviour that keeps one SequenceAgent per owner object. PlaySequence
 * binds an owner, creating its agent if needed, and hands the sequence to that agent. Every frame,
 * Update calls TriggerUpdate on each agent that is still valid and drops the others. Static
 * helpers look up agents by owner or animator, load SequenceData assets from Resources, and keep a
 * key/value store shared by everyone. Most static methods use Instance directly, so an instance
 * must have run Awake before they are called.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class SequenceSystem : MonoBehaviour
{
    /// <summary>
    /// Filled lazily from Resources the first time it is read or preloaded.
    /// </summary>
    static private List<SequenceData> _allSequences;
    private List<SequenceAgent> _agents = new List<SequenceAgent>();
    /// <summary>
    /// Reused buffer, so that agents are not removed from _agents while that list is being looped
    /// over.
    /// </summary>
    private List<SequenceAgent> _toRemove = new List<SequenceAgent>();
    /// <summary>
    /// Well-known keys for sequence context dictionaries. SequencePlayer uses kTargets, and
    /// PlaySequence fills kSelfPos.
    /// </summary>
    public static readonly string kSelf = "@self";
    public static readonly string kSelfPos = "@selfPos";
    public static readonly string kSource = "@source";
    public static readonly string kSourcePos = "@sourcePos";
    public static readonly string kTargets = "@targets";
    public static readonly string kTargetPos = "@targetPos";
    public static readonly string kHittenObject = "@hittenObject";
    public static readonly string EventOnUpdate = "OnUpdate";
    /// <summary>
    /// Static, so it outlives scenes and the instance. Only Reset clears it, and only while an
    /// instance exists.
    /// </summary>
    static Dictionary<string, object> _sharedContext = new Dictionary<string, object>();


    // ----- SINGLETON -----
    private static SequenceSystem _instance = null;
    static SequenceSystem Instance
    {
        get
        {
            return _instance;
        }
    }

    public static List<SequenceData> AllSequences
    {
        get
        {
            PreloadSequences();            
            return _allSequences;
        }
    }

    /// <summary>
    /// Loads again whenever the cache is null or empty. If there are no assets under "Sequences/",
    /// every call runs Resources.LoadAll again.
    /// </summary>
    public static void PreloadSequences()
    {
        if (_allSequences == null || _allSequences.Count == 0)
        {
            _allSequences = Resources.LoadAll<SequenceData>("Sequences/").ToList();
        }
    }

    /// <summary>
    /// Returns null both for a missing key and for a key stored with a null value, so the two cases
    /// cannot be told apart here.
    /// </summary>
    public static object SharedValue(string p_key)
    {
        object returnValue = null;
        if (_sharedContext.ContainsKey(p_key))
        {
            returnValue = _sharedContext[p_key];
        }
        return returnValue;
    }

    public static void SetSharedValue(string p_key, object p_value)
    {
        _sharedContext[p_key] = p_value;
    }

    /// <summary>
    /// Linear search that returns the first asset in load order with a matching m_id, or null when
    /// none matches.
    /// </summary>
    public static SequenceData GetSequence(string p_sequenceId)
    {
        SequenceData sequenceData = null;
        for (int i = 0; i < AllSequences.Count; i++)
        {
            SequenceData sequence = AllSequences[i];   
            if (sequence.m_id == p_sequenceId)
            {
                sequenceData = sequence;                     
                break;
            }
        }
        return sequenceData;
    }

    void Awake()
    {
        // ReferenceEquals checks for a real C# null, skipping UnityEngine.Object's overloaded
        // comparison. The first instance stays registered and survives scene loads. A later one
        // destroys only its own component and leaves its GameObject in place.
        if (object.ReferenceEquals(null, _instance))
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        // Only the registered instance clears itself. Stopping its coroutines also stops
        // everything started through ActionCoroutine.
        if (object.ReferenceEquals(this, _instance))
        {
            _instance.StopAllCoroutines();
            _instance = null;
        }
    }

    /// <summary>
    /// Pour lancer un event manuellement sur une séquence
    /// </summary>
    static public void TriggerEvent(object p_object, string p_event)
    {
        // Does nothing when p_object has no agent.
        SequenceAgent trigger = Agent(p_object);
        if (trigger != null)
        {
            trigger.TriggerEvent(p_event);
        }

    }
    /// <summary>
    /// Done in two passes: agents with a null transform or owner are collected first and removed
    /// after the loop, so the list being looped over does not change.
    /// </summary>
    void UpdateSequence()
    {
        _toRemove.Clear();
        for (int i = 0; i < _agents.Count; i++)
        {
            SequenceAgent agent = _agents[i];
            if (agent.m_transform != null && agent.Owner != null)
            {
                _agents[i].TriggerUpdate();
            }
            else
            {
                _toRemove.Add(agent);
            }
        }
        for (int i = 0; i < _toRemove.Count; i++)
        {
            SequenceAgent agent = _toRemove[i];
            _agents.Remove(agent);
        }
    }
    public void Update()
    {
        // Debug aid: pressing Space logs the unit and agent counts, and each agent's owner,
        // transform and sequence count.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Debug.Log("unit =" + Unit.m_allUnits.Count);
            Debug.Log("agent =" + _agents.Count);
            for (int i = 0; i < _agents.Count; i++)
            {
                SequenceAgent agent = _agents[i];
                Debug.Log("owner:" + agent.Owner + " tr:" + agent.m_transform + " count:" + agent.Sequences.Count);
                if (agent.Owner == null)
                {
                    Debug.Log("IS DEAD");
                }
            }
        }

        UpdateSequence();
    }
    /// <summary>
    /// Coroutines run on the singleton, so they are tied to its lifetime rather than to the
    /// caller's.
    /// </summary>
    static public void ActionCoroutine(IEnumerator p_method)
    {
        Instance.StartCoroutine(p_method);
    }
    /// <summary>
    /// Returns the first agent whose Owner equals p_object, or null when p_object is null or has no
    /// agent.
    /// </summary>
    static public SequenceAgent Agent(object p_object)
    {
        SequenceAgent sequenceAgent = null;
        if (p_object != null)
        {
            for (int i = 0; i < Instance._agents.Count; i++)
            {
                SequenceAgent agent = Instance._agents[i];
                if (agent != null && agent.Owner == p_object)
                {
                    sequenceAgent = agent;
                    break;
                }
            }
        }
        return sequenceAgent;
    }
    /// <summary>
    /// Every agent that shares this animator receives the event, not just the first match.
    /// </summary>
    static public void EventAnimation(Animator p_animator, string p_eventName)
    {
        if (p_animator != null)
        {
            for (int i = 0; i < Instance._agents.Count; i++)
            {
                if (Instance._agents[i].m_animator == p_animator)
                {
                    Instance._agents[i].TriggerEvent(p_eventName);
                }
            }
        }
    }
    /// <summary>
    /// Keeps at most one agent per owner. When the owner is already bound, its agent's transform
    /// and animator stay as they were. A new agent's animator GameObject gets a
    /// DispatchNotification component if it has none, and dead agents are then pruned.
    /// </summary>
    static public void Bind(object p_owner, Transform p_transform, Animator p_animator = null)
    {
        if (p_owner != null)
        {
            SequenceAgent agent = Agent(p_owner);
            if (agent == null)
            {
                if (p_animator != null)
                {
                    DispatchNotification dispatch = p_animator.gameObject.GetComponent<DispatchNotification>();
                    if (dispatch == null)
                    {
                        p_animator.gameObject.AddComponent<DispatchNotification>();
                    }
                }
                Instance._agents.Add(new SequenceAgent(p_owner, p_transform, p_animator));
                Instance.GC();
            }
        }
    }
    static public void PlaySequence(SequenceData p_sequenceData, Dictionary<string, object> p_context, object p_owner, Transform p_transform, Animator p_animator = null)
    {
        // Binds first so that the overload below finds an agent for the owner.
        Bind(p_owner, p_transform, p_animator);
        PlaySequence(p_sequenceData, p_owner,  p_context);
    }
    /// <summary>
    /// Does nothing when the owner or sequence is null, or when the owner's agent is missing or has
    /// a null transform. The context is created when none is given.
    /// </summary>
    static public void PlaySequence(SequenceData p_sequenceData, object p_owner, Dictionary<string, object> p_context = null)
    {
        if (p_owner != null && p_sequenceData != null)
        {
            if (p_context == null)
            {
                p_context = new Dictionary<string, object>();
            }
            SequenceAgent agent = Agent(p_owner);
            if (agent != null && agent.m_transform != null)
            {
                agent.SetOwner(p_owner);
                // kSelfPos is set to the agent's position at the moment of playing, unless the
                // caller already put a value there.
                if (!p_context.ContainsKey(kSelfPos))
                {
                    p_context[kSelfPos] = agent.m_transform.position;
                }
                agent.AddSequence(p_sequenceData,p_context);
            }
        }
    }
    static public void StopSequence(SequenceData p_sequenceData, object p_owner)
    {
        // Stops by the sequence's first ActionData. A sequence with no actions throws
        // ArgumentOutOfRangeException, and a null p_sequenceData throws NullReferenceException,
        // but only when the owner has an agent.
        SequenceAgent sequenceAgent =Agent(p_owner);
        if (sequenceAgent!=null)
        {
            sequenceAgent.RemoveSequence(p_sequenceData.m_actions[0]);    
        }
    }

    /// <summary>
    /// Pour retirer une unité de la liste des units qui reçoivent des events
    /// </summary>
    static public void Remove(object p_owner)
    {
        // Does nothing when no instance exists. Otherwise it drops every agent of the owner and
        // then prunes dead ones.
        if (!object.ReferenceEquals(Instance,null))
        {
            Instance._agents.RemoveAll(a => a.Owner == p_owner);
            Instance.GC();
        }
    }

    static public void Reset()
    {
        // Clears both the shared values and all agents, but only while an instance exists.
        if (!object.ReferenceEquals(Instance, null))
        {
            _sharedContext.Clear();
            Instance._agents.Clear();
        }
    }

    static public void Clear()
    {
        if (!object.ReferenceEquals(Instance, null))
        {
            Instance.GC();
        }
    }
    /// <summary>
    /// Prunes agents whose owner or transform is null. Bind, Remove and Clear call it.
    /// </summary>
    void GC()
    {
        _agents.RemoveAll(a => a.Owner == null || a.m_transform == null);
    }
}
