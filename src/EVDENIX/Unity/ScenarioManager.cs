/*
 * Routes scenario control to one shared ScenarioPlayer component that is created on first use. The
 * extension methods let a StepAction remove steps by id or group, swap the step that owns it for
 * another, queue a step, or set the final status. They and LoadScenario and ClearScenario all go
 * through the Player property.
 */
using UnityEngine;

namespace EVDENIX.Unity
{
    public static class ComputeStepActions
    {
        public static void RemoveStep(this StepAction p_sender, string p_id)
        {
            ScenarioManager.Player.RemoveStepByID(p_id);
        }
        public static void RemoveSteps(this StepAction p_sender, int p_group)
        {
            ScenarioManager.Player.RemoveStepByGroup(p_group);
        }

        /// <summary>
        /// Replaces the step that owns this action (m_stepOrigin) with p_step; the new step is only
        /// queued and loads on the next Update.
        /// </summary>
        public static void MoveOnStep(this StepAction p_sender, StepData p_step)
        {
            ScenarioManager.Player.MoveStepToOther(p_sender.m_stepOrigin, p_step);
        }

        public static void AddGlobalStep(this StepAction p_sender, StepData p_step)
        {
            ScenarioManager.Player.AddStep(p_step);
        }

        /// <summary>
        /// PENDING is ignored, so this can set an end status but can never set the status back to
        /// pending.
        /// </summary>
        public static void EndScenario(this StepAction p_sender, ScenarioStatus p_status)
        {
            if (p_status != ScenarioStatus.PENDING)
            {
                ScenarioManager.Player.m_status = p_status;
            }
        }
    }

    public class ScenarioManager
    {
        /// <summary>
        /// Cached player component; null until Player is first read.
        /// </summary>
        static ScenarioPlayer _player;

        public static ScenarioPlayer Player
        {
            get
            {
                if (_player == null)
                {
                    GameObject obj = GameObject.Find("ScenarioPlayer");
                    obj = new GameObject();
                    obj.name = "ScenarioPlayer";
                    // Keeps the player object alive across scene loads, so active steps survive a
                    // scene change.
                    GameObject.DontDestroyOnLoad(obj);
                    _player = obj.AddComponent<ScenarioPlayer>();
                }

                return _player;
            }
        }

        public static void LoadScenario(Scenario p_scenarioTemplate)
        {
            Player.LoadScenario(p_scenarioTemplate);
        }

        public static void ClearScenario()
        {
            Player.Clear();
        }
    }

}
