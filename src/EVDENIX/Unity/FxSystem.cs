/*
 * Runs a sequence's fx step as a coroutine handed to SequenceSystem. After an optional delay it
 * takes a copy of the step's prefab from PoolSystem and places it by origin, slot, context
 * position and per-axis overrides, then sets its rotation, scale and group. Moving modes (Move,
 * Thunder, Tube) hand the fx to an FxBehaviour. Every other mode calls FxStep.Finish at once with
 * the hit targets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EVDENIX.Unity
{
    /// <summary>
    /// Spawns the fx of a sequence's FxStep: a pooled copy of the step's prefab, placed at its origin,
    /// and either sent from the source to the destinations (FxBehaviour) or left on its origin.
    /// </summary>
    public static class FxSystem
    {
        public static void AddFx(FxStep p_fxData, Sequence p_sequence, object p_source, List<object> p_destinations, float p_delay)
        {
            SequenceSystem.ActionCoroutine(SpawnFx(p_fxData, p_sequence, p_source, p_destinations, p_delay));
        }

        private static IEnumerator SpawnFx(FxStep p_fxData, Sequence p_sequence, object p_source, List<object> p_destinations, float p_delay)
        {
            // A delay of zero or less skips the wait entirely.
            if (p_delay > 0f)
            {
                yield return new WaitForSeconds(p_delay);
            }

            NotificationParameter l_hit = null;
            if (p_destinations.Count > 0)
            {
                // The hit list is a copy, so later changes to p_destinations don't change what
                // Finish receives; with no destinations it stays null.
                l_hit = NotificationParameter.Set(SequenceSystem.kHittenObject, new List<object>(p_destinations));
            }

            // Nothing to show: the sequence still goes on.
            if (p_fxData.m_prefab == null)
            {
                p_fxData.Finish(p_sequence, l_hit);
                yield break;
            }

            bool l_moving = p_fxData.m_parentMode == FxParentMode.Move
                            || p_fxData.m_parentMode == FxParentMode.Thunder
                            || p_fxData.m_parentMode == FxParentMode.Tube;

            // A moving fx starts on its source; a still one sits on its target when the origin says so.
            object l_origin = p_source;
            // Only the first destination serves as origin: with targets A and B, a still fx whose
            // origin is Target sits on A.
            if (!l_moving && p_fxData.m_origin == FxOrigin.Target && p_destinations.Count > 0)
            {
                l_origin = p_destinations[0];
            }

            // A named context position wins over the origin's transform.
            if (!string.IsNullOrEmpty(p_fxData.m_positionOrigin) && p_sequence.m_context != null
                && p_sequence.m_context.ContainsKey(p_fxData.m_positionOrigin)
                && p_sequence.m_context[p_fxData.m_positionOrigin] is Vector3)
            {
                l_origin = p_sequence.m_context[p_fxData.m_positionOrigin];
            }

            GameObject l_fx = PoolSystem.Spawn(p_fxData.m_prefab);
            Transform l_transform = l_fx.transform;

            if (l_origin is Vector3)
            {
                l_transform.position = (Vector3)l_origin;
            }
            else
            {
                // When no transform is found, the fx keeps the position the pool gave it.
                Transform l_slot = OriginSlot(l_origin, p_fxData.m_slotOrigin);
                if (l_slot != null)
                {
                    // Only a still fx is parented, so it follows its slot; a moving one must stay
                    // free to travel and takes only the start position.
                    if (!l_moving)
                    {
                        l_transform.SetParent(l_slot, false);
                    }
                    l_transform.position = l_slot.position;
                }
            }

            if (p_fxData.m_overwritePosition)
            {
                Vector3 l_position = l_transform.position;
                // Each flagged axis is replaced on its own: an fx at (2, 3, 0) with only the Y
                // flag and m_newYPos 5 ends at (2, 5, 0).
                if (p_fxData.m_overwriteXPos) l_position.x = p_fxData.m_newXPos;
                if (p_fxData.m_overwriteYPos) l_position.y = p_fxData.m_newYPos;
                if (p_fxData.m_overwriteZPos) l_position.z = p_fxData.m_newZPos;
                l_transform.position = l_position;
            }

            if (p_fxData.m_resetRotation)
            {
                l_transform.rotation = Quaternion.identity;
            }

            if (p_fxData.m_dynamicSize)
            {
                // An m_size of 1.5 gives a scale of (1.5, 1.5, 1.5), replacing the prefab's own
                // scale.
                l_transform.localScale = Vector3.one * p_fxData.m_size;
            }

            if (!string.IsNullOrEmpty(p_fxData.m_createdGroup))
            {
                AddToGroup(p_fxData, p_sequence, l_fx);
            }

            NotificationSystem.Publish(new InstantiateFxEvent { m_fx = l_fx, m_source = p_source });

            // The component is added here because the still branch below reads it without a null
            // check.
            if (p_fxData.m_autoDestroy && l_fx.GetComponent<FXAutoDestroy>() == null)
            {
                l_fx.AddComponent<FXAutoDestroy>();
            }

            if (p_fxData.m_playSequenceOnFx != null)
            {
                // Without a shared context, the fx's own sequence sees only the source under
                // kSource.
                Dictionary<string, object> l_context = p_fxData.m_shareContext ? p_sequence.m_context : new Dictionary<string, object>() { { SequenceSystem.kSource, p_source } };
                SequenceSystem.PlaySequence(p_fxData.m_playSequenceOnFx, l_context, l_fx, l_transform, l_fx.GetComponent<Animator>());
            }

            if (l_moving)
            {
                // FxBehaviour travels to each destination and calls the step's Finish on arrival.
                FxBehaviour l_behaviour = l_fx.GetComponent<FxBehaviour>();
                if (l_behaviour == null)
                {
                    l_behaviour = l_fx.AddComponent<FxBehaviour>();
                }
                // Init gets the resolved origin, which may be a context Vector3 rather than the
                // source.
                l_behaviour.Init(p_fxData, p_sequence, l_origin, p_destinations, p_fxData.m_parentMode);
            }
            else
            {
                if (p_fxData.m_autoDestroy)
                {
                    l_fx.GetComponent<FXAutoDestroy>().ScheduleDestroy(p_fxData.m_delayDestroy);
                }
                p_fxData.Finish(p_sequence, l_hit);
            }
        }

        /// <summary>
        /// The bound agent's transform, else the GameObject's own, narrowed to the named slot when found.
        /// </summary>
        private static Transform OriginSlot(object p_origin, FxSlotName p_slotName)
        {
            Transform l_transform = null;

            // An agent bound to the origin wins over the origin being a GameObject. The GameObject
            // test uses Unity's null check, so a destroyed object gives no transform.
            SequenceAgent l_agent = SequenceSystem.Agent(p_origin);
            if (l_agent != null && l_agent.m_transform != null)
            {
                l_transform = l_agent.m_transform;
            }
            else if (p_origin is GameObject && (GameObject)p_origin != null)
            {
                l_transform = ((GameObject)p_origin).transform;
            }

            // Any other origin, such as an object with no agent, gives null.
            if (l_transform == null)
            {
                return null;
            }

            Transform l_slot = FxSlot.FindSlot(l_transform.gameObject, p_slotName);
            return l_slot != null ? l_slot : l_transform;
        }

        /// <summary>
        /// The fx joins the named group of the sequence's context, or of its agent's context.
        /// </summary>
        private static void AddToGroup(FxStep p_fxData, Sequence p_sequence, GameObject p_fx)
        {
            Dictionary<string, object> l_context = p_sequence.m_context;
            // With m_agentContext set but no agent, the sequence's own context is used.
            if (p_fxData.m_agentContext && p_sequence.Agent != null)
            {
                l_context = p_sequence.Agent.m_context;
            }

            if (l_context == null)
            {
                return;
            }

            object l_value;
            List<object> l_group = null;
            if (l_context.TryGetValue(p_fxData.m_createdGroup, out l_value))
            {
                l_group = l_value as List<object>;
            }
            // A missing key, or a value that isn't a List<object>, gets a new list stored under
            // the name; later fx of the same group append to it.
            if (l_group == null)
            {
                l_group = new List<object>();
                l_context[p_fxData.m_createdGroup] = l_group;
            }
            l_group.Add(p_fx);
        }
    }
}
