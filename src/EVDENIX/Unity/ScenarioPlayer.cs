/*
 * Runs a scenario as a set of active steps whose actions fire on entry, on exit, after a timer,
 * every frame, or on a notification event. AddStep and RemoveStep only queue changes, into
 * _stepToAdd and _stepToRemove. Update first applies queued removals, then ticks timers and
 * OnUpdate actions, then loads queued steps. This keeps m_currentSteps unchanged while Update
 * iterates it, even though actions call back into these methods. LoadScenario queues the
 * template's root steps, which start on the next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVDENIX.Unity
{
    public class ScenarioPlayer : MonoBehaviour
    {
        public Scenario m_template;
        public ScenarioStatus m_status;

        public List<StepData> m_currentSteps = new List<StepData>();
        /// <summary>
        /// Remaining seconds for each loaded OnTime action. LoadStep fills it from m_time and
        /// Update counts it down.
        /// </summary>
        public Dictionary<StepAction, float> m_timers = new Dictionary<StepAction, float>();

        /// <summary>
        /// OnTime actions that have already fired; Update skips them until RemoveStep drops them.
        /// </summary>
        List<StepAction> _actionToRemove = new List<StepAction>();
        List<StepData> _stepToRemove = new List<StepData>();
        List<StepData> _stepToAdd = new List<StepData>();

        private void Start()
        {

        }

        public void Clear()
        {
            // Runs each step's OnExit actions and unregisters its observers; the steps leave
            // m_currentSteps on the next Update.
            RemoveSteps(m_currentSteps);
            m_template = null;
        }

        void Update()
        {
            // Removals queued since the last frame are applied before iterating, so a removed step
            // gets no further OnTime or OnUpdate ticks.
            foreach(StepData toRemove in _stepToRemove)
            {
                m_currentSteps.Remove(toRemove);
            }

            _stepToRemove.Clear();

            foreach (StepData step in m_currentSteps)
            {
                foreach (StepAction action in step.m_stepActions)
                {
                    // An OnTime action fires once. It then stays in _actionToRemove until its
                    // step is removed, so it is skipped from then on.
                    if (action != null && !_actionToRemove.Contains(action))
                    {
                        // An OnTime action without a timer entry does nothing. Example: m_time 2
                        // at 60 fps loses about 0.0167 per frame and fires after roughly 120
                        // frames.
                        if (action.m_trigger == StepActionTrigger.OnTime && m_timers.ContainsKey(action))
                        {
                            float time = m_timers[action];
                            time -= Time.deltaTime;
                            if (time <= 0)
                            {
                                action.Execute(null);
                                _actionToRemove.Add(action);
                            }
                            else
                            {
                                m_timers[action] = time;
                            }
                        }
                        else if (action.m_trigger == StepActionTrigger.OnUpdate)
                        {
                            action.Execute(null);
                        }
                    }
                }
            }

            // LoadStep can run OnEnter actions that queue more steps into _stepToAdd; those are
            // loaded on the next frame.
            List<StepData> stepsToLoad = new List<StepData>(_stepToAdd);
            _stepToAdd.Clear();
            foreach (StepData step in stepsToLoad)
            {
                LoadStep(step);
            }
        }

        /// <summary>
        /// The destination is queued before the origin's OnExit actions run. The origin leaves at
        /// the start of the next Update, and the destination loads at the end of it.
        /// </summary>
        public void MoveStepToOther(StepData p_stepOrigin, StepData p_stepDestination)
	    {
            AddStep(p_stepDestination);
            RemoveStep(p_stepOrigin);
	    }

        public void RemoveStepByID(string p_id)
        {
            // Only the first step with a matching id is removed.
            StepData step = m_currentSteps.Find((s) => { return s.m_id == p_id; });
            if (step != null)
            {
                RemoveStep(step);
            }
        }

        public void RemoveStepByGroup(int p_group)
        {
            List<StepData> steps = m_currentSteps.FindAll((s) => { return s.m_group == p_group; });
            RemoveSteps(steps);
        }

        public void RemoveSteps(List<StepData> p_steps)
        {
            // Iterates a copy, so the passed list may change during the loop without breaking
            // enumeration.
            foreach (StepData step in new List<StepData>(p_steps))
            {
                RemoveStep(step);
            }
        }

        /// <summary>
        /// p_step must not be null. OnExit actions run before timers and observers are dropped. The
        /// step leaves m_currentSteps on the next Update.
        /// </summary>
        public void RemoveStep(StepData p_step)
        {
            foreach (StepAction action in p_step.m_stepActions)
            {
                if (action.m_trigger == StepActionTrigger.OnExit)
                {
                    action.Execute(null);
                }
            }

            foreach (StepAction action in p_step.m_stepActions)
            {
                if (action.m_trigger == StepActionTrigger.OnTime)
                {
                    // Clearing the fired mark here lets the same action fire again if its step is
                    // loaded later.
                    m_timers.Remove(action);
                    _actionToRemove.Remove(action);
                }
            }

            foreach (StepAction action in p_step.m_stepActions)
            {
                if (action.m_trigger == StepActionTrigger.OnEvent)
                {
                    NotificationCenter.RemoveObserver(action.m_eventListened, action.Execute);
                }
            }               
            
            _stepToRemove.Add(p_step);  
	    }

        public void LoadScenario(Scenario p_scenarioTemplate)
        {
            m_template = p_scenarioTemplate;
            // Current steps are removed through RemoveStep, so their OnExit actions run and
            // their event observers are dropped.
            RemoveSteps(m_currentSteps);
            // Cleared directly because RemoveSteps only queues removals.
            m_currentSteps.Clear();
            m_timers.Clear();

            // A null template throws here. Root steps are only queued and enter on the next
            // Update.
            foreach (StepData step in m_template.m_rootSteps)
            {
                AddStep(step);
            }
        }

        public void AddStep(StepData p_step)
        {
            // Null steps are ignored.
            if (p_step != null)
            {
                _stepToAdd.Add(p_step);    
            }
        }

        private void LoadStep(StepData p_step)
        {
            // The step joins m_currentSteps before its OnEnter actions run, so those actions can
            // already find it by id or group.
            m_currentSteps.Add(p_step);

            foreach (StepAction action in p_step.m_stepActions)
            {
                if (action.m_trigger == StepActionTrigger.OnEnter)
                {
                    action.Execute(null);
                }
                else if (action.m_trigger == StepActionTrigger.OnEvent)
                {
                    Debug.Log("action.m_eventListened " + action.m_eventListened);
                    NotificationCenter.AddObserver(action.m_eventListened, action.Execute);
                }
                else if (action.m_trigger == StepActionTrigger.OnTime)
                {
                    // Dictionary.Add throws if the action already has a timer, for example when
                    // the same step is loaded twice without being removed.
                    m_timers.Add(action, action.m_time);
                }
            }
        }
    }
}
