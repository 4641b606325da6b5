/*
 * Tracks the sequences running for one owner, animator and transform, and drives them with named
 * events and timed update ticks. AddSequence either restarts a running sequence built from the
 * same first action or creates a new one, queuing it for updates when its template enables them.
 * TriggerUpdate advances a timer per updatable sequence each frame and fires the update event when
 * its delay passes. RemoveSequence marks matching sequences finished and drops them from every
 * list and the timer map.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EVDENIX.Unity;

public class SequenceAgent
{
    //Sequences propertys
    public Dictionary<string, object> m_context = new Dictionary<string, object>();

    /// <summary>
    /// Held weakly, so the agent does not keep the owner alive; Owner then yields null once it is
    /// collected.
    /// </summary>
    private WeakReference _owner;
    public Animator m_animator;
    public Transform m_transform;

    List<Sequence> _sequencesCurrent = new List<Sequence>();

    List<Sequence> _sequencesToUpdate = new List<Sequence>();
    /// <summary>
    /// Staging list for new updatable sequences, merged only after the update loop so the list
    /// being walked never changes mid-loop.
    /// </summary>
    List<Sequence> _sequencesToUpdateAdd = new List<Sequence>();
    /// <summary>
    /// Time accumulated per updatable sequence, set to zero in AddSequence and removed together
    /// with the sequence.
    /// </summary>
    Dictionary<Sequence, float> _sequencesToUpdateTimers = new Dictionary<Sequence, float>();

    //--------------------------------------------------------------------

    public SequenceAgent(object p_owner, Transform p_tranform, Animator p_animator)
    {
        SetOwner(p_owner);
        m_transform = p_tranform;
        m_animator = p_animator;
    }

    public object Owner { get { return _owner == null ? null : _owner.Target; } }

    public List<Sequence> Sequences { get { return _sequencesCurrent; } }

    public void SetOwner(object p_owner)
    {
        _owner = new WeakReference(p_owner);
    }

    public void TriggerEvent(string p_eventName)
    {
        // Iterates a copy so handlers that add or remove sequences cannot alter the list during
        // the loop.
        List<Sequence> list = new List<Sequence>();
        list.AddRange(_sequencesCurrent);

        for (int i = 0; i < list.Count; i++)
        {
            Sequence sequence = list[i];
            sequence.HandleEvent(p_eventName, NotificationParameter.Set());
        }
    }
    
    public void TriggerUpdate()
    {
        for (int i = 0; i < _sequencesToUpdate.Count; i++)
        {
            Sequence sequence = _sequencesToUpdate[i];

            float timer = _sequencesToUpdateTimers[sequence];
            timer += Time.deltaTime;

            // Fires at most once per call and carries the excess, e.g. delay 0.5, timer 0.45 plus
            // deltaTime 0.1 gives 0.55, fires, keeps 0.05.
            if (timer > sequence.OnUpdateTimer)
            {
                sequence.HandleEvent(SequenceSystem.EventOnUpdate, null);
                timer -= sequence.OnUpdateTimer;
            }

            _sequencesToUpdateTimers[sequence] = timer;
        }

        // Sequences queued during this call start ticking on the next call.
        _sequencesToUpdate.AddRange(_sequencesToUpdateAdd);
        _sequencesToUpdateAdd.Clear();
    }

    //--------------------------------------------------------------------

    public void RemoveSequence(ActionData p_sequenceTemplate)
    {
        List<Sequence> sequenceCurrentListRemove = _sequencesCurrent.FindAll(s => s.m_template == p_sequenceTemplate);
        for (int i = 0; i < sequenceCurrentListRemove.Count; i++)
        {
            Sequence sequence = sequenceCurrentListRemove[i];
            sequence.m_finished = true;
            _sequencesCurrent.Remove(sequence);
        }

        // Staged sequences also own a timer entry, so it is removed along with them.
        sequenceCurrentListRemove = _sequencesToUpdateAdd.FindAll(s => s.m_template == p_sequenceTemplate);
        for (int i = 0; i < sequenceCurrentListRemove.Count; i++)
        {
            Sequence sequence = sequenceCurrentListRemove[i];
            sequence.m_finished = true;
            _sequencesToUpdateAdd.Remove(sequence);
            _sequencesToUpdateTimers.Remove(sequence);
        }

        sequenceCurrentListRemove = _sequencesToUpdate.FindAll(s => s.m_template == p_sequenceTemplate);
        for (int i = 0; i < sequenceCurrentListRemove.Count; i++)
        {
            Sequence sequence = sequenceCurrentListRemove[i];
            sequence.m_finished = true;
            _sequencesToUpdate.Remove(sequence);
            _sequencesToUpdateTimers.Remove(sequence);
        }
    }

    //--------------------------------------------------------------------
    
    public void AddSequence(SequenceData p_sequenceTemplate, Dictionary<string, object> p_context)
    {
        //verificando se já nao tem uma sequencia em execucao igual a que tentamos iniciar agora...
        ActionData templateData = p_sequenceTemplate.m_actions[0];

        // A sequence is identified by the template's first action, so a restart swaps the context
        // but keeps any existing update timer.
        Sequence oldSequence = _sequencesCurrent.Find(s => s.m_template == templateData);

        //se encontramos, apenas atualizamos o contexto e reiniciamos a sequencia
        if (oldSequence != null)
        {
            oldSequence.m_context = p_context;
            oldSequence.Start();
        }
        else
        {
            //caso contrario, adicionamos esta sequencia a lista dos sequencias actuais
            Sequence sequence = new Sequence(this, templateData, p_context, p_sequenceTemplate.name);
            _sequencesCurrent.Add(sequence);
            sequence.Start();

            if (sequence.m_template.m_onUpdateEnabled)
            {
                sequence.OnUpdateTimer = p_sequenceTemplate.m_onUpdateDelay;
                _sequencesToUpdateAdd.Add(sequence);
                _sequencesToUpdateTimers[sequence] = 0f;
}
        }
    }
}
