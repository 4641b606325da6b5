/*
 * Displays one squad slot in the army editor and lets the player create or edit the squad at index
 * `_index`. `Init` stores the index and mode and draws the slot. `UpdateDisplay` then sets the
 * build button, collider, info canvas and animator from four things: the session state, the
 * tutorial state, whether a squad exists at that index, and whether the index is in
 * `m_turtlesBuilt`. `Update` polls for the squad each frame and shows a training loader while it
 * trains. `Build` records the index as built and redraws the slot later. `OpenEdit` follows the
 * `_enabled` flag that `UpdateDisplay` last computed.
 */
using EVDENIX.Unity;
using UnityEngine;

public class OpenNewSquad : MonoBehaviour {

    public GameObject m_displayObject;
    public Animator m_animator;
    public SequenceData m_sequence;
    public Canvas m_info;
    public GameObject m_build;
    public GameObject m_training;
    public Collider m_collider;
    public int m_positionIndex;

    private Squad _squad;
    private TeamPlayer _mode;
    private int _index;
    private static OpenNewSquad _selected;
    public TurtleTrainingLoaderDisplay _turtleTrainingLoaderDisplay;

    public int Index {
        get {
            return _index;
        }
    }

    private bool _enabled = true;

    public bool Enabled {
        get {
            return _enabled;
        }
    }

    public void Build()
    {
        // Everything is skipped unless the animator exists and is active, so in that case the
        // index is not recorded as built either.
        if(m_animator != null && m_animator.isActiveAndEnabled)
        {
            m_build.SetActive (false);
            // Once the index is in `m_turtlesBuilt` and the tutorial is done, `UpdateDisplay`
            // hides the build button and enables the collider and info canvas for this slot.
            Session.UserCurrent.m_turtlesBuilt.Add (_index);
            AudioGlobalEmitter.PostEvent ("Action_NewTurtle");
            m_animator.SetTrigger ("TriggerArrive");
            // `Invoke` finds the method by its name string, so renaming `UpdateDisplay` would
            // silently stop this refresh, which runs four seconds after the arrival trigger.
            Invoke ("UpdateDisplay", 4.0f);
        }
    }

    public void Init(int p_index, TeamPlayer p_mode)
    {
        _index = p_index;
        _mode = p_mode;
        _squad = Session.UserArmy.GetSquad (_index);
        UpdateDisplay ();
    }

    void Update()
    {
        // The squad may not exist yet at `Init`, so the lookup is retried every frame until it
        // returns one.
        if (_squad == null) {
			_squad = Session.UserArmy.GetSquad(_index);
        }

        // Training holds only in active editing, with a squad whose `m_time` differs from
        // `m_timeMax`.
        bool training = Session.State == UserState.EditingActive && _squad != null && !(_squad.m_time == _squad.m_timeMax);

        if (m_training != null) {
            // The loader is created lazily, once, the first time training is seen. Passing `false`
            // to `SetParent` keeps it in local layout under `m_training`. After that it is only
            // shown or hidden through `m_training`.
            if(_turtleTrainingLoaderDisplay == null && training)
            {
                GameObject go = GameObject.Instantiate(Prefabs.TurtleTrainingLoader);
                go.transform.SetParent(m_training.transform, false);
                _turtleTrainingLoaderDisplay = go.GetComponent<TurtleTrainingLoaderDisplay>();
            }

			m_training.SetActive(training);
        }
        if(_squad != null && _squad.UnitType != null && training && _turtleTrainingLoaderDisplay != null)
        {
            _turtleTrainingLoaderDisplay.UpdateProgressWithSquad(_squad);
        }

    } 

    private void UpdateDisplay()
    {
        if (_squad == null) {
            _squad = Session.UserArmy.GetSquad(_index);
        }

        // An empty slot has no squad, and either the tutorial is done or it is tutorial step 1 and
        // the index is 1. For example, during `Step01_EditSquad` a squad-less index 0 is not
        // empty, so `OpenEdit` will not create a squad there.
        bool empty = _squad == null && (Session.UserCurrent.TutoState == TutorialState.Done || (Session.UserCurrent.TutoState == TutorialState.Step01_EditSquad && _index == 1));
                    
        _enabled = empty;

        if (Session.State == UserState.EditingPassive) 
        {
            // In passive editing the whole slot object is hidden as soon as a squad occupies it.
            gameObject.SetActive(_squad == null);

            if (m_info != null) {
                m_info.enabled = _squad == null && (Session.UserCurrent.TutoState == TutorialState.Done || Session.UserCurrent.TutoState == TutorialState.Step01_EditSquad);
            }
        }
        else if (Session.State == UserState.EditingActive) 
        {
            if (m_build != null) 
            {
                // The build button appears only on a squad-less slot that was never built, after
                // the tutorial.
                m_build.SetActive(_squad == null && Session.UserCurrent.TutoState == TutorialState.Done && !Session.UserCurrent.m_turtlesBuilt.Contains(_index)); 
            }

            if (m_collider != null) 
            {
                // Taps are accepted on a squad-less slot during tutorial step 1, or after the
                // tutorial on a slot that has a squad or was already built.
                m_collider.enabled = (Session.UserCurrent.TutoState == TutorialState.Step01_EditSquad && _squad == null) || (Session.UserCurrent.TutoState == TutorialState.Done && (_squad != null || Session.UserCurrent.m_turtlesBuilt.Contains(_index)));
            }

            if (m_animator != null && m_animator.isActiveAndEnabled && _squad == null && Session.UserCurrent.TutoState == TutorialState.Done && !Session.UserCurrent.m_turtlesBuilt.Contains(_index)) 
            {
                // A zero-duration `CrossFade` jumps straight to the Transiting state.
                m_animator.CrossFade ("Transiting", 0.0f);
            }

            if (m_info != null) 
            {
                m_info.enabled = _squad == null && (Session.UserCurrent.TutoState == TutorialState.Done && Session.UserCurrent.m_turtlesBuilt.Contains(_index) || Session.UserCurrent.TutoState == TutorialState.Step01_EditSquad);
            }
        }

        if (m_animator != null && m_animator.isActiveAndEnabled) 
        {
            // `IsEmpty` is pushed in every session state, not only the two editing states above.
            m_animator.SetBool ("IsEmpty", empty);
        }
    }

    private Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    /// <summary>
    /// When the slot is not empty, the squad is looked up again by index rather than taken from
    /// `_squad`. A negative index or a missing squad makes this a no-op.
    /// </summary>
    public void OpenEdit() 
    {
        if (_enabled) 
        {
            EditSquadSystem.NewSquad(_mode, _transform.position, _index);
        }
        else 
        {
            if (_index >= 0) {
                Squad squadData = Session.UserArmy.GetSquad(_index);
                if (squadData != null) {
                    EditSquadSystem.EditSquad(squadData);
                }
            }
        }
    }

    public void Highlight(bool p_enable) 
    {
        if (m_animator != null && m_animator.isActiveAndEnabled) 
        {
            m_animator.SetBool ("IsHighlighted", p_enable);
        }
    }
}
