/*
 * Pans a camera over a map in the x/z plane, driven by pointer drags from InputSystem, scripted
 * moves through SetDestination and optional release inertia. Each frame Update moves the transform
 * toward _destination, either along a timed curve (an override move) or by exponential smoothing
 * while dragging. It then pushes the view back inside the MapBounds rectangle. LateUpdate measures
 * drag velocity and, after release, keeps sliding the camera with decaying speed. OnDrag only
 * writes _destination, so the actual movement happens in Update, and a running override move
 * blocks both drags and ordinary SetDestination calls until it finishes.
 */
using EVDENIX.Unity;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class CameraPan : MonoBehaviour, IInputController
{
    /// <summary>
    /// Drag-follow rate: each frame the camera covers Time.deltaTime * 40 of the remaining gap,
    /// about two thirds at 60 fps; at 30 fps the factor exceeds 1 and Vector3.Lerp clamps it, so
    /// the camera snaps onto the destination.
    /// </summary>
    private static float _speed = 40f;

    public MapBounds m_mapBounds;
    public bool m_disableUserInteraction = false;

    [Space(20)]
    public bool m_inertia = false;
    /// <summary>
    /// Fraction of inertial speed kept per unscaled second, applied as Pow(rate, dt); with 0.135
    /// the speed falls to about 37% after half a second.
    /// </summary>
    public float m_decelerationRate = 0.135f;
    /// <summary>
    /// Scales the measured per-second drag displacement into the stored inertial velocity.
    /// </summary>
    public float m_velocityIncreaseCoef = 0.01f;
    private Vector3 _velocity = Vector3.zero;
    private Vector3 _prevPosition = Vector3.zero;
    /// <summary>
    /// Set when a drag starts with inertia enabled and cleared by ReinitInertia; LateUpdate applies
    /// post-release sliding only while it is set.
    /// </summary>
    private bool _dragInitiated = false;

    private Camera _camera;
    private Transform _transform;

    /// <summary>
    /// World positions of the MapBounds corner markers, cached by UpdateMapBounds and read by
    /// CalculateConstrainOffset.
    /// </summary>
    private Vector3 _upLeft;
    private Vector3 _downRight;
    /// <summary>
    /// True while a user drag is in progress; set by the first accepted OnDrag call and cleared on
    /// pointer down and up.
    /// </summary>
    private bool _dragInit = false;
    private Vector3 _originPos;
    /// <summary>
    /// World point grabbed when the drag began; later OnDrag calls keep it under the pointer.
    /// </summary>
    private Vector3 _dragBeginPosition;

    private Vector3 _destination;
    /// <summary>
    /// When true, Update interpolates from _overrideMoveOriginPos to _destination over
    /// _overrideMoveTotalTime seconds, shaped by _curve if one was given.
    /// </summary>
    private bool _overrideMove;
    private float _overrideMoveCurrentTime;
    private float _overrideMoveTotalTime;
    private Vector3 _overrideMoveOriginPos;
    private AnimationCurve _curve;

    public Camera CameraUsed
    {
        get
        {
            if (_camera == null)
            {
                // Looked up once and cached.
                _camera = GetComponent<Camera>();
            }
            return _camera;
        }
    }
    public Vector3 BottomLeft
    {
        get
        {
            // The viewport rect is normalized, so scaling it by the camera's pixel size gives the
            // corner in pixels, which Map.MapPositionFromInput turns into a map position; the
            // other corner properties repeat this with the matching rect edges.
            Vector3 bl = new Vector3(CameraUsed.rect.xMin * CameraUsed.pixelWidth,
                                     CameraUsed.rect.yMin * CameraUsed.pixelHeight, 0.0f);
            
            bl = Map.MapPositionFromInput(bl);

            return (bl);
        }
    }
    public Vector3 TopLeft
    {
        get
        {
            Vector3 tl = new Vector3(CameraUsed.rect.xMin * CameraUsed.pixelWidth,
                                     CameraUsed.rect.yMax * CameraUsed.pixelHeight, 0.0f);
            tl = Map.MapPositionFromInput(tl);

            return (tl);
        }
    }
    public Vector3 BottomRight
    {
        get
        {
            Vector3 br = new Vector3(CameraUsed.rect.xMax * CameraUsed.pixelWidth,
                                     CameraUsed.rect.yMin * CameraUsed.pixelHeight, 0.0f);
            br = Map.MapPositionFromInput(br);

            return (br);
        }
    }
    public Vector3 TopRight
    {
        get
        {
            Vector3 tr = new Vector3(CameraUsed.rect.xMax * CameraUsed.pixelWidth,
                                     CameraUsed.rect.yMax * CameraUsed.pixelHeight, 0.0f);
            tr = Map.MapPositionFromInput(tr);

            return (tr);
        }
    }

    private Vector3 Destination
    {
        get
        {
            return _destination;
        }
    }

    private void Awake()
    {
        _transform = transform;
        // Starting the destination at the current position keeps the first drag smoothing from
        // pulling the camera anywhere else.
        _destination = _transform.position;
        _overrideMoveOriginPos = _transform.position;
        _overrideMoveTotalTime = 1;

        UpdateMapBounds();
    }

    void Start()
    {
        // Clamps once, then registers at the lowest priority so higher-priority controllers such
        // as zoom see input first and can claim it.
        ConstrainToBounds();

        InputSystem.AddController(this, InputPriority.Lowest);
    }

    void OnDestroy()
    {
        InputSystem.RemoveController(this);
    }

    void Update()
    {
        if (_overrideMove)
        {
            // With a total time of zero or less, progress stays 1 and the camera jumps straight to
            // the destination.
            float currentTime = 1;
            if (_overrideMoveTotalTime > 0)
            {
                // For example, 0.25 s into a 1 s move gives progress 0.25, which passes through
                // the curve before the lerp; time is advanced after positioning, so the first
                // frame sits at the origin.
                currentTime = _overrideMoveCurrentTime / _overrideMoveTotalTime;
                if (_curve != null)
                {
                    currentTime = _curve.Evaluate(currentTime);
                }
            }

            _transform.position = Vector3.Lerp(_overrideMoveOriginPos, _destination, currentTime);
            _overrideMoveCurrentTime += Time.deltaTime;
        }
        else if (_dragInit)
        {
            _transform.position = Vector3.Lerp(_transform.position, _destination, Time.deltaTime * _speed);
        }

        if (_overrideMove && _overrideMoveCurrentTime >= _overrideMoveTotalTime)
        {
            // Finishing snaps exactly onto the destination and returns control to drags and
            // ordinary destinations.
            _overrideMove = false;
            _transform.position = _destination;
        }

        // When clamping moved the camera, the destination is synced to the clamped position so
        // drag smoothing doesn't pull it back out; during an override move this call is ignored.
        if (ConstrainToBounds())
        {
            SetDestination(_transform.position);
        }
    }

    private void LateUpdate()
    {
        if (!_overrideMove)
        {
            if (m_inertia)
            {
                // Unscaled time keeps inertia running regardless of Time.timeScale.
                float dt = Time.unscaledDeltaTime;
                // Coasting happens only after the release of a drag that began with inertia on,
                // and only while some velocity remains.
                if (!_dragInit && _velocity != Vector3.zero && _dragInitiated)
                {
                    Vector3 positionOffset = _transform.position;
                    // Steps i = 0 and 2, the x and z components; y is forced to zero so the camera
                    // never coasts vertically.
                    for (int i = 0; i < 3; i += 2)
                    {
                        if (m_inertia)
                        {
                            _velocity[i] *= Mathf.Pow(m_decelerationRate, dt);
                            // Components under 0.01 are zeroed so the slide ends instead of
                            // decaying forever.
                            if (Mathf.Abs(_velocity[i]) < 0.01f)
                            {
                                _velocity[i] = 0;
                            }
                            positionOffset[i] = positionOffset[i] + _velocity[i] * dt;
                        }
                        else
                        {
                            _velocity[i] = 0;
                        }
                        _velocity.y = 0;
                    }

                    if (_velocity != Vector3.zero)
                    {
                        _transform.position = positionOffset;
                        ConstrainToBounds();
                    }
                }

                // While dragging, velocity is this frame's displacement per second times
                // m_velocityIncreaseCoef, blended in with factor dt * 10 so a single jerky frame
                // doesn't dominate.
                if (_dragInit && _dragInitiated)
                {
                    Vector3 velocity = (_transform.position - _prevPosition) / dt * m_velocityIncreaseCoef;
                    _velocity = Vector3.Lerp(_velocity, velocity, dt * 10f);
                }

                // Recorded every frame so the next frame's displacement is measured from here.
                _prevPosition = _transform.position;
            }
        }
        else
        {
            // Override moves discard any pending inertia.
            ReinitInertia();
        }
    }

    /// <summary>
    /// Ordinary requests are dropped while an override move runs; an override request is always
    /// accepted and restarts timing from the current position. p_time is stored on every accepted
    /// call but only read during override moves.
    /// </summary>
    public void SetDestination(Vector3 p_position, bool p_override = false, float p_time = 1, AnimationCurve p_curve = null)
    {
        if (!_overrideMove || p_override)
        {
            _overrideMove = p_override;
            _destination = p_position;

            _overrideMoveTotalTime = p_time;

            if (_overrideMove)
            {
                _curve = p_curve;
                _overrideMoveCurrentTime = 0;
                _overrideMoveOriginPos = _transform.position;
            }
        }
    }

    /// <summary>
    /// Uses the assigned MapBounds or searches the scene, caches its corners, places the camera on
    /// the start marker for the session state and syncs the destination to it. PlayingActive also
    /// disables user interaction.
    /// </summary>
    public void UpdateMapBounds()
    {
        MapBounds mb;
        if (m_mapBounds != null)
        {
            mb = m_mapBounds;
        }
        else
        {
            mb = FindObjectOfType<MapBounds>();
        }

        _upLeft = mb.m_topLeft.position;
        _downRight = mb.m_bottomRight.position;

        if (Session.State == UserState.PlayingActive || Session.State == UserState.WatchingReplay)
        {
            if (mb.m_cameraPosOpponent != null)
            {
                _transform.position = mb.m_cameraPosOpponent.position;
            }
        }
        else
        {
            if (mb.m_cameraPos != null)
            {
                _transform.position = mb.m_cameraPos.position;
            }
        }

        SetDestination(_transform.position);

        if (Session.State == UserState.PlayingActive)
        {
            m_disableUserInteraction = true;
        }
    }

    /// <summary>
    /// Returns true only when it moved the camera. During PlayingActive with the battle running or
    /// waiting for landing and interaction disabled, it does nothing.
    /// </summary>
    public bool ConstrainToBounds()
    {
        if (Session.State == UserState.PlayingActive)
        {
            if (BattleSystem.Status == BattleStatus.Running || BattleSystem.Status == BattleStatus.WaitingLanding)
            {
                if (m_disableUserInteraction)
                {
                    return false;
                }
            }
        }

        if (_transform != null)
        {
            Vector3 offset = CalculateConstrainOffset();
            // The offset comes back as map 2D, with depth in y; moving y into z turns it into a
            // world x/z shift.
            offset.z = offset.y;
            offset.y = 0;

            if (offset.magnitude > 0)
            {
                _transform.position = _transform.position - offset;
                return true;
            }
        }
        return false;
    }

    private Vector3 CalculateConstrainOffset()
    {
        Vector3 BottomLeft = this.BottomLeft;
        // The z of each corner is copied into y so ConstrainRect can compare in 2D against the
        // bounds built from the corner markers.
        BottomLeft.y = BottomLeft.z;

        Vector3 TopRight = this.TopRight;
        TopRight.y = TopRight.z;

        Vector2 min = new Vector2(_upLeft.x, _downRight.z);
        Vector2 max = new Vector2(_downRight.x, _upLeft.z);

        Vector3 constrained = ConstrainRect(min, max, BottomLeft, TopRight);

        return (constrained);
    }

    /// <summary>
    /// Returns how far the view must shift so it stays on the map. On an axis where the map is
    /// larger than the view, the view extent is widened by the size difference on both sides, so a
    /// shift happens only once a view edge leaves the map. Example on x: map 0..100 and view
    /// -20..10 (size 30); the difference 70 widens the view to -90..80, map max 100 &gt; 80 gives
    /// -20, and the caller subtracts it, moving the view to 0..30.
    /// </summary>
    public Vector2 ConstrainRect(Vector2 p_minRect, Vector2 p_maxRect, Vector2 p_minArea, Vector2 p_maxArea)
    {
        var result = new Vector2(0, 0);

        var sceneSize = p_maxRect - p_minRect;
        var cameraSize = p_maxArea - p_minArea;

        if (sceneSize.x > cameraSize.x)
        {
            var diff = sceneSize.x - cameraSize.x;
            p_minArea.x -= diff;
            p_maxArea.x += diff;
        }

        if (sceneSize.y > cameraSize.y)
        {
            var diff = sceneSize.y - cameraSize.y;
            p_minArea.y -= diff;
            p_maxArea.y += diff;
        }

        if (p_minRect.x < p_minArea.x) result.x += p_minArea.x - p_minRect.x;
        if (p_maxRect.x > p_maxArea.x) result.x -= p_maxRect.x - p_maxArea.x;
        if (p_minRect.y < p_minArea.y) result.y += p_minArea.y - p_minRect.y;
        if (p_maxRect.y > p_maxArea.y) result.y -= p_maxRect.y - p_maxArea.y;

        return result;
    }

    /// <summary>
    /// Only acts with inertia on: stops any slide and restarts velocity measurement from the
    /// current position; outside override moves it also resets the destination so drag smoothing
    /// holds the camera still.
    /// </summary>
    private void ReinitInertia()
    {
        if (m_inertia)
        {
            _velocity = Vector3.zero;
            _prevPosition = _transform.position;
            _dragInitiated = false;
            if (!_overrideMove)
            {
                _destination = _prevPosition;
            }
        }
    }

    public void OnPointerDown(bool p_alreadyClaimed)
    {
        // Each press stops any slide, clears drag state and calls MapArea.CleanPopup.
        _originPos = transform.position;
        _dragInit = false;
        MapArea.CleanPopup();
        ReinitInertia();
    }

    public void OnPointerUp(bool p_alreadyClaimed)
    {
        // draggedFarEnough is true when a drag happened but left the camera within one unit of
        // where the press began.
        bool draggedFarEnough = _dragInit && Vector3.Distance(_originPos, transform.position) < 1;
        // An unclaimed release closes all popups when there was no drag, or only that short one.
        if (!p_alreadyClaimed)
        {
            if (!_dragInit || draggedFarEnough)
            {
                PopupSystem.CloseAllPopups();
            }
        }
        _dragInit = false;
    }

    public void OnDrag(bool p_alreadyClaimed, Vector3 p_clickOriginPosition)
    {
        // Ignored with two or more touches down, during override moves, or when another controller
        // already claimed the input.
        if (!m_disableUserInteraction && gameObject.activeInHierarchy && Input.touchCount < 2 &&
            !_overrideMove && !p_alreadyClaimed)
        {
            if (!_dragInit)
            {
                _dragInit = true;
                // The first accepted call only anchors the drag; movement starts on the next call.
                _dragBeginPosition = Map.MapPositionFromInput(p_clickOriginPosition);

                if (m_inertia)
                {
                    _dragInitiated = true;
                    _prevPosition = _transform.position;
                    _velocity = Vector3.zero;
                }
            }
            else
            {
                // Offset between the anchored world point and the one now under the pointer;
                // adding it to the camera position keeps the grabbed point under the finger.
                Vector3 dist = _dragBeginPosition - Map.MapPositionFromInput(Input.mousePosition);
                SetDestination(_transform.position + dist);
            }
        }
    }
}
