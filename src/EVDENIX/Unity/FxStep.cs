/*
 * A serializable step that only holds settings for spawning a prefab: its origin, parent mode,
 * destination, motion and bend, position overrides, size, destruction, and an optional sequence to
 * play on it. The only behaviour it has is its type label, "Fx".
 */
using System;
using UnityEngine;
using DG.Tweening;

namespace EVDENIX.Unity
{
    [Serializable]
    public class FxStep : SequenceStep
    {
        public GameObject m_prefab;
        public string m_createdGroup;
        public bool m_agentContext;

        public FxOrigin m_origin;
        public string m_positionOrigin;
        public FxSlotName m_slotOrigin;
        public float m_delay;

        public FxParentMode m_parentMode;

        public FxDestination m_destination;
        public string m_positionDestination;
        public FxSlotName m_slotDestination;

        public bool m_isRelativeToDistance;
        /// <summary>
        /// Default values for a new step: close range 0.1, speed 1, maximum bend height 1.
        /// </summary>
        public float m_closeRange = 0.1f;
        public float m_speed = 1;
        public float m_bendHeight;
        public float m_maxBendHeight = 1;
        public float m_bendAngle;


        public bool m_changeParentOnReach;
        /// <summary>
        /// The per-axis flags choose which of m_newXPos, m_newYPos and m_newZPos are paired with
        /// m_overwritePosition.
        /// </summary>
        public bool m_overwritePosition;
        public bool m_overwriteXPos;
        public bool m_overwriteYPos;
        public bool m_overwriteZPos;
        public float m_newXPos;
        public float m_newYPos;
        public float m_newZPos;

        public bool m_dynamicSize;
        public float m_size;
        public bool m_resetRotation;
        public bool m_autoDestroy;
        public bool m_moveThrough;
        public float m_delayDestroy;
        /// <summary>
        /// A nested SequenceData asset, held by reference.
        /// </summary>
        public SequenceData m_playSequenceOnFx;
        public bool m_shareContext;


        public FxStep(Vector2 p_nodePos)
            : base(p_nodePos)
        {
        }

        override public string ActionStepType
        {
            get { return "Fx"; }
        }
    }
}
