/*
 * Zooms an orthographic camera with the scroll wheel, a two-finger pinch or scripted SetZoom
 * calls. Input only changes the target size m_zoomCurrent. Update eases orthographicSize toward
 * that target and asks the sibling CameraPan to shift so the world point under the pointer stays
 * put, then clamps the view to the map. It registers with InputSystem at high priority and claims
 * two-touch drags, so CameraPan sees them as already claimed.
 */
using EVDENIX.Unity;
using UnityEngine;

public class CameraZoom : MonoBehaviour, IInputController
{
    private int _zoomCount = 0;
    private Camera _camera;
    private CameraPan _cameraPan;
    private Transform _transform;

    /// <summary>
    /// Target orthographic size; gestures may push it up to 2 units past the limits, and Update
    /// pulls it back once the gesture ends.
    /// </summary>
    public float m_zoomCurrent;

    public MapBounds m_mapBounds;
    private float _prevTouchDeltaMag = 0.0f;

    /// <summary>
    /// Largest allowed size: the smaller of the configured device limit and the size at which the
    /// map still fills the screen.
    /// </summary>
    private float _zoomOutMax;
    public bool m_disableUserInteraction = false;
    private bool _isZoomed = false;

    private Vector3 _upLeft;
    private Vector3 _downRight;
    /// <summary>
    /// Screen point held fixed while zooming: the screen centre by default, otherwise the mouse or
    /// the pinch midpoint.
    /// </summary>
    private Vector2 mouseScreenPos;

    private MapBounds _boundary;

    private bool _animated;
    private float _animationZoomCurrentTime;
    private float _animationZoomTotalTime;
    private float _animationZoomOrigin;
    private AnimationCurve _curve;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _transform = transform;
        _cameraPan = GetComponent<CameraPan>();
        mouseScreenPos = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);

        UpdateMapBounds();
    }

    private void UpdateMapBounds()
    {
        Setboundary();

        _upLeft = _boundary.m_topLeft.position;
        _downRight = _boundary.m_bottomRight.position;

        float zoomOutMax = Utils.IsTablet() ? Session.Data.m_zoomOutMaxTablet : Session.Data.m_zoomOutMax;
        _zoomOutMax = Mathf.Min(ComputeMinOrthographicSize(), zoomOutMax);
    }

    void Start()
    {
        m_zoomCurrent = _camera.orthographicSize;
        // In EditingPassive, a CameraFrame on the start marker can override the initial zoom.
        if (Session.State == UserState.EditingPassive && _boundary != null)
        {
            CameraFrame c = _boundary.m_cameraPos.GetComponent<CameraFrame>();
            if (c != null)
            {
                m_zoomCurrent = c.m_zoomOverride;
            }
        }
        InputSystem.AddController(this, InputPriority.High);
    }

    private void Setboundary()
    {
        if (m_mapBounds != null)
        {
            _boundary = m_mapBounds;
        }
        else
        {
            _boundary = FindObjectOfType<MapBounds>();
        } 
    }

    void OnDestroy()
    {
        InputSystem.RemoveController(this);
    }

    /// <summary>
    /// Returns the orthographic size at which the map bounds exactly fill the screen, taking the
    /// smaller of the width and height fits so both axes stay covered. It projects two points half
    /// the bounds apart and, since screen distance scales inversely with orthographicSize, rescales
    /// the current size. Example: size 10, a 2000x1000 screen (aspect 2) and dx of 1500 px give a =
    /// 1500 / 2 / 1000 * 10 = 7.5; at 7.5 the screen spans 30 world units, the same span those 1500
    /// px covered at size 10.
    /// </summary>
    private float ComputeMinOrthographicSize()
    {
        var s1 = _downRight.x - _upLeft.x; // width
        var s2 = _upLeft.z - _downRight.z; // height

        var v1 = _camera.WorldToScreenPoint(new Vector3(s1 / 2.0f, 0, s2 / 2.0f));
        var v2 = _camera.WorldToScreenPoint(new Vector3(-s1 / 2.0f, 0, -s2 / 2.0f));

        var dx = v1.x - v2.x; // on screen
        var dy = v1.y - v2.y; // on screen

        // a is the width fit and b the height fit.
        var temp = dx / _camera.aspect;
        var x2 = dy * _camera.aspect;

        var a = temp / Screen.height * _camera.orthographicSize;
        var b = x2 / Screen.width * _camera.orthographicSize;

        return Mathf.Min(b, a);
    }

    public void OnPointerDown(bool p_alreadyClaimed)
    {
        // Resetting the pinch distance makes the first two-finger frame a baseline with no zoom
        // step.
        _prevTouchDeltaMag = 0;
    }

    public void OnPointerUp(bool p_alreadyClaimed)
    {
        _prevTouchDeltaMag = 0;
    }

    public void OnDrag(bool p_alreadyClaimed, Vector3 p_clickOriginPosition)
    {
        if (!m_disableUserInteraction && !_animated && gameObject.activeInHierarchy &&
            !p_alreadyClaimed && Input.touchCount == 2)
        {
            // Claiming stops lower-priority controllers such as panning from acting on the pinch.
            InputSystem.Claim();
            Zoom();
        }
    }

    private void Zoom()
    {
        // No zooming while a popup is displayed.
        if (!PopupSystem.DisplayingPopup)
        {
            float z = 0f;
            // Scales steps with screen height: 1500 px gives 0.05, so a wheel step of 150 changes
            // the target by 7.5.
            float mul = Screen.height / 30000f;
            mouseScreenPos = Input.mousePosition;

            if (Input.touchCount == 2)
            {
                Touch t1 = Input.GetTouch(0);
                Touch t2 = Input.GetTouch(1);
                float deltaMagnitude = (t1.position - t2.position).magnitude;

                if (_prevTouchDeltaMag > 0)
                {
                    // Fingers moving apart make z negative, which lowers the size and zooms in.
                    z = _prevTouchDeltaMag - deltaMagnitude;
                }

                mouseScreenPos = Vector2.Lerp(t1.position, t2.position, 0.5f);

                _prevTouchDeltaMag = deltaMagnitude;
            }
            else
            {
                _prevTouchDeltaMag = 0;
            }

            // Wheel input replaces any pinch step; rolling forward zooms in.
            if (Input.GetAxis("Mouse ScrollWheel") > 0)
            {
                z = -150.0f;
            }
            else if (Input.GetAxis("Mouse ScrollWheel") < 0)
            {
                z = 150.0f;
            }

            m_zoomCurrent += z * mul;

            // Allows a 2-unit overshoot past either limit during a gesture.
            if (m_zoomCurrent < Session.Data.m_zoomInMax - 2)
            {
                m_zoomCurrent = Session.Data.m_zoomInMax - 2;
            }
            else if (m_zoomCurrent > _zoomOutMax + 2)
            {
                m_zoomCurrent = _zoomOutMax + 2;
            }
        }
    }

    private void CameraConstrainToBounds()
    {
        if (_cameraPan != null)
        {
            _cameraPan.ConstrainToBounds();
        }
    }

    /// <summary>
    /// Screens narrower than 1.35:1, such as 4:3, get a 15% larger target. p_curve must not be
    /// null, because Update evaluates it without a check. The target isn't clamped here; Update
    /// clamps it on frames without wheel input and with fewer than two touches.
    /// </summary>
    public void SetZoom(float p_zoom, float p_animationTime, AnimationCurve p_curve)
    {
        if ((float)Screen.width / Screen.height < 1.35)
        {
            p_zoom *= 1.15f;
        }
        m_zoomCurrent = p_zoom;
        _animated = true;
        _animationZoomCurrentTime = 0;
        _animationZoomTotalTime = p_animationTime;
        _curve = p_curve;
        _animationZoomOrigin = _camera.orthographicSize;
        mouseScreenPos = new Vector2(Screen.width / 2.0f, Screen.height / 2.0f);
    }

    void Update()
    {
        if ((Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0f))
        {
            if (!m_disableUserInteraction && !_animated)
            {
                Zoom();
            }
        }
        else if (Input.touchCount < 2)
        {
            // Once no gesture is active, the overshoot springs back into the exact range.
            if (m_zoomCurrent < Session.Data.m_zoomInMax || m_zoomCurrent > _zoomOutMax)
            {
                m_zoomCurrent = Mathf.Clamp(m_zoomCurrent, Session.Data.m_zoomInMax, _zoomOutMax);
            }
        }

        if (Mathf.Abs(_camera.orthographicSize - m_zoomCurrent) > 0.1f)
        {
            // World point under the pivot before resizing.
            Vector3 normScreen = Map.MapPositionFromInput(mouseScreenPos);

            if (_animated)
            {
                _animationZoomCurrentTime += Time.deltaTime;
                // For example, 0.5 s into a 1 s animation evaluates the curve at 0.5.
                float curveCoef = _curve.Evaluate(_animationZoomCurrentTime / _animationZoomTotalTime);

                _camera.orthographicSize = Mathf.Lerp(_animationZoomOrigin, m_zoomCurrent, curveCoef);

                if (_animationZoomCurrentTime >= _animationZoomTotalTime)
                {
                    _camera.orthographicSize = m_zoomCurrent;
                    _animated = false;
                }
            }
            else
            {
                // Free zoom eases by Time.deltaTime * 10 of the gap per frame and snaps once
                // within 0.1.
                _camera.orthographicSize = Mathf.Lerp(_camera.orthographicSize, m_zoomCurrent, Time.deltaTime * 10);
                if (Mathf.Abs(_camera.orthographicSize - m_zoomCurrent) <= 0.1f)
                {
                    _camera.orthographicSize = m_zoomCurrent;
                }
            }

            Vector3 newScreen = Map.MapPositionFromInput(mouseScreenPos);
            Vector3 pos;
            pos = new Vector3();
            // Shifting the camera by the pivot's drift keeps that world point at the same screen
            // position; CameraPan ignores this request during its own override moves.
            pos.x = _transform.position.x + (normScreen.x - newScreen.x);
            pos.z = _transform.position.z + (normScreen.z - newScreen.z);
            pos.y = _transform.position.y;

            _cameraPan.SetDestination(pos);
            CameraConstrainToBounds();
        }
        else
        {
            // Within 0.1 of the target, any animation counts as finished.
            _animated = false;
        }
        // Sends the current size to the audio emitter every frame.
        AudioGlobalEmitter.SetRTPCValue("Zoom", _camera.orthographicSize);
    }
}
