/*
 * Drives one unit's jump between a turtle and the ground as a small state machine over
 * BoardingState. SetLanding or SetBoarding starts a jump, and UpdateLanding or UpdateBoarding must
 * then be called each frame until it calls SetOnLand or SetOnBoard to settle the unit. On board,
 * the unit is parented to the root transform at a fixed local pose, with its nav agent and
 * orientation off. On land, it is reparented to its group or the global unit root with both turned
 * back on. Each jump waits a fixed delay, then moves along a straight line over a fixed time,
 * lifted by an optional height curve.
 */
using UnityEngine;

public class BoardingPos {
    AnimationCurve _curve;

    float _jumpTimeCurrent;
    /// <summary>
    /// Duration of the airborne part, measured with the p_deltaTime passed to the update methods.
    /// </summary>
    static float _jumpTime = 0.5f;

    float _jumpDelayCurrent = 0f;
    /// <summary>
    /// The wait before a jump starts and, when landing, the wait after touchdown before the unit is
    /// released; unlike the jump, these delays advance with Time.deltaTime.
    /// </summary>
    static float _jumpDelay = 0.45f;

    float _postLandingDelayCurrent = 0f;
    float _startLandingDelayCurrent = 0f;

    public BoardingState		m_state;
    public Unit					m_unit;
    public TransformData        m_boardingTransformData;

    public Transform				m_landingTransform;
    public Transform				m_rootTransform;
    public Vector3				    m_startPos = Vector3.zero;
    Vector3                         _landingPos;

    public SequenceData				m_jumpBeginSequence;
    public SequenceData				m_jumpEndSequence;

    public BoardingPos(Unit p_unit, BoardingState p_state, TransformData p_boardingTransformData, AnimationCurve p_curve, Transform p_landingTransform, Transform p_rootTransform, SequenceData p_jumpBeginSequence, SequenceData p_jumpEndSequence) {
        m_unit = p_unit;
        m_state = p_state;
        m_boardingTransformData = p_boardingTransformData;
        _curve = p_curve;
		m_landingTransform = p_landingTransform;

        m_jumpBeginSequence = p_jumpBeginSequence;
        m_jumpEndSequence = p_jumpEndSequence;
        m_rootTransform = p_rootTransform;

        // A unit created on board is snapped into place without the jump-end sequence; one created
        // on land is sent to the landing point.
        if(m_state == BoardingState.OnBoard) {
            SetOnBoard(true);
        }
        else if(m_state == BoardingState.OnLand) {
            m_unit.m_move.SetPath(new System.Collections.Generic.List<Vector3> { m_landingTransform.position });
        }
	}

    public void SetOnBoard(bool p_immediatly = false) {
        if(m_unit != null && m_unit.m_transform != null) {
            m_unit.AddFlag(UnitFlag.OnTurtle);
            // Clearing this makes the next landing or boarding count its jump delay from zero.
            _jumpDelayCurrent = 0f;

            if(!p_immediatly) {
                SequenceSystem.PlaySequence(m_jumpEndSequence, m_unit);
            }
            m_unit.m_move.EnableAgent(false);
            m_unit.m_move.EnableOrientation(false);

            // Reparenting keeps the world position, then the local pose from the boarding data
            // overrides it, so the unit always sits at the same place on the root.
            m_unit.m_transform.SetParent(m_rootTransform, true);
            m_unit.m_transform.localPosition = m_boardingTransformData.m_position;
            m_unit.m_transform.localRotation = m_boardingTransformData.m_quaternion;

            m_state = BoardingState.OnBoard;
        }
    }

    public void SetOnLand() {
        if(m_unit != null) {
            m_unit.RemoveFlag(UnitFlag.OnTurtle);
            _jumpDelayCurrent = 0f;
            m_unit.m_move.EnableOrientation(true);
            m_unit.m_move.EnableAgent(true);

            if(m_unit.m_group != null) {
                m_unit.m_transform.SetParent(m_unit.m_group.m_transform, true);
                // A grouped unit is sent to its landing point only if its group has no destination
                // of its own.
                if(!m_unit.m_group.m_move.HasDestination) {
                    m_unit.m_group.MoveTo(_landingPos, MoveType.Player);
                }
            }
            else {
                m_unit.m_transform.SetParent(Unit.UnitGlobalRoot, true);
            }
            m_state = BoardingState.OnLand;
        }
    }

    public void SetLanding() {
        if(m_unit != null) {
            // Zero vectors mean "not yet captured"; UpdateLanding fills them in on its first frame
            // after the delays.
            m_startPos = Vector3.zero;
            _landingPos = Vector3.zero;
            _jumpTimeCurrent = 0f;
            _postLandingDelayCurrent = 0f;
            // Staggers units so they do not all jump together: id 27 gives 7 / 30, about 0.23 s,
            // and every id gives a value from 0 to 0.3 s.
            _startLandingDelayCurrent = (m_unit.m_id % 10) / 30f;

            m_unit.m_move.EnableOrientation(false);
            m_unit.m_move.EnableAgent(false);

            m_state = BoardingState.Landing;
        }
    }

    public void SetBoarding() {
        if(m_unit != null) {
            m_unit.m_move.EnableOrientation(false);
            m_unit.m_move.EnableAgent(false);

            SequenceSystem.PlaySequence(m_jumpBeginSequence, m_unit);

            // Unlike landing, boarding plays the jump-begin sequence at once and records the start
            // position immediately.
            m_startPos = m_unit.m_transform.position;
            _jumpTimeCurrent = 0f;

            m_state = BoardingState.Boarding;
        }
    }

    public void UpdateBoarding(float p_deltaTime) {
        if(m_unit != null) {
            if(_jumpDelayCurrent >= _jumpDelay) {
                _jumpTimeCurrent += p_deltaTime;

                float percentage = Mathf.Clamp01(_jumpTimeCurrent / _jumpTime);
                float yOffest = 0f;
                if(_curve != null) {
                    yOffest = _curve.Evaluate(percentage);
                }

                // The target is the boarding pose converted to world space each frame, so it
                // follows the root if the root moves. At percentage 0.5 the unit is midway along
                // the line, raised by the curve's value at 0.5.
                Vector3 newUnitPos = Vector3.Lerp(m_startPos, m_rootTransform.TransformPoint(m_boardingTransformData.m_position), percentage) + new Vector3(0f, yOffest, 0f);
                
                m_unit.m_move.SetPosition(newUnitPos);
                // Lerping by Time.deltaTime * 10 each frame eases the rotation toward the target
                // without exactly reaching it; SetOnBoard then sets the exact local rotation.
                m_unit.m_transform.rotation = Quaternion.Lerp(m_unit.m_transform.rotation, m_rootTransform.rotation * m_boardingTransformData.m_quaternion, Time.deltaTime * 10f);

                // Clamp01 holds percentage at 1 once the jump time is used up, so this test is met
                // on the last frame at the latest.
                if(percentage >= 0.99f) {
                    SetOnBoard();
                }
            }
            else {
                // Until the delay has elapsed, the unit only turns toward the landing transform's
                // rotation turned 180 degrees about Y.
                m_unit.m_transform.rotation = Quaternion.Lerp(m_unit.m_transform.rotation, Quaternion.Euler(m_landingTransform.rotation.eulerAngles + new Vector3(0f, 180f, 0f)), Time.deltaTime * 10f);
                _jumpDelayCurrent += Time.deltaTime;
            }
        }
    }

    public void UpdateLanding(float p_deltaTime) {
        if(m_unit != null) {
            if(_startLandingDelayCurrent > 0f ) {
                _startLandingDelayCurrent -= Time.deltaTime;
                if(_startLandingDelayCurrent <= 0f) {
                    // The jump-begin sequence plays on the frame the stagger runs out; the jump
                    // delay is then counted before the unit moves.
                    SequenceSystem.PlaySequence(m_jumpBeginSequence, m_unit);
                }
            }
            else if(_jumpDelayCurrent >= _jumpDelay) {
                if(m_startPos == Vector3.zero) {
                    // The start position is taken here rather than in SetLanding, so it is
                    // wherever the unit stands after the delays.
                    m_startPos = m_unit.m_transform.position;
                }
                // Sampled once per landing, as SetLanding clears it; each unit is offset by id
                // around the landing transform.
                if(_landingPos == Vector3.zero) {
                    NavMeshHit hit;
                    // The offset point is snapped to the nearest navmesh position within 10 units,
                    // across all areas (-1).
                    NavMesh.SamplePosition(m_landingTransform.position + GroupMove.OffsetPos(m_unit.m_id % 10, 10) * Session.Data.m_unitSeparation / 3f, out hit, 10f, -1);
                    _landingPos = hit.position;
                }

                _jumpTimeCurrent += p_deltaTime;

                float percentage = Mathf.Clamp01(_jumpTimeCurrent / _jumpTime);

                float yOffest = 0f;
                if(_curve != null) {
                    yOffest = _curve.Evaluate(percentage);
                }
                
                Vector3 newUnitPos = Vector3.Lerp(m_startPos, _landingPos, percentage) + new Vector3(0f, yOffest, 0f);

                m_unit.m_move.SetPosition(newUnitPos);
                m_unit.m_transform.rotation = Quaternion.Lerp(m_unit.m_transform.rotation, m_landingTransform.rotation, Time.deltaTime * 10f);

                if(percentage >= 0.99f) {
                    // This value is still zero only on the first frame after touchdown, so the
                    // jump-end sequence plays once.
                    if(_postLandingDelayCurrent == 0f) {
                        SequenceSystem.PlaySequence(m_jumpEndSequence, m_unit);
                    }

                    if(_postLandingDelayCurrent >= _jumpDelay) {
                        SetOnLand();
                    }
                    else {
                        _postLandingDelayCurrent += Time.deltaTime;
                    }
                }
            }
            else {
                _jumpDelayCurrent += Time.deltaTime;
            }
        }
    }
}
