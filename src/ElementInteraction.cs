/*
 * Turns pointer events dispatched by InputSystem into press, click, drag and release callbacks for
 * a world object. Start registers the object with InputSystem at m_priority, and OnDestroy queues
 * its removal. InputSystem then calls OnPointerDown, OnDrag and OnPointerUp, telling each call
 * whether a controller earlier in the same dispatch already claimed the event. A press starts an
 * interaction only when this object is the nearest enabled hit under the pointer. Moving past a
 * small threshold turns the press into a drag, or ends it if the object is not draggable. A
 * release within ThresholdTimeClick seconds fires m_onClick.
 */
using EVDENIX.AnalyticsService;
using UnityEngine;
using UnityEngine.Events;

public class ElementInteraction : MonoBehaviour, IInputController 
{
	public bool m_draggable;

	public UnityEvent m_onDrag;

	public UnityEvent m_onClick;

	public UnityEvent m_onPointerDown;

	public UnityEvent m_onPointerUp;

	public InputPriority m_priority = InputPriority.Normal;

	/// <summary>
	/// Real time of the last pointer down; on release it is compared against ThresholdTimeClick.
	/// </summary>
	float _timeClick;

	public bool m_enabled = true;

	/// <summary>
	/// _clicked marks a press on this object that has not yet become a drag, and _dragged marks an
	/// active drag. EndInteraction clears both.
	/// </summary>
	bool _clicked;
	bool _dragged;

	/// <summary>
	/// _clickPosition is the screen position of the press. _offset is the horizontal offset from
	/// the map point under the pointer to this transform, so a drag keeps the point where the
	/// object was grabbed.
	/// </summary>
	Vector3 _clickPosition;
    Vector3 _offset;

    /// <summary>
    /// Screen distance in pixels from the press that the pointer must exceed before OnDrag treats
    /// the movement as a drag.
    /// </summary>
    static float _thresholdDrag = 2f;
    public static readonly float ThresholdTimeClick = 0.4f;

    private Transform _transform;

    #region Mono Behaviour
    void Start()
    {
        _transform = transform;
        // Registration happens in Start, so input dispatched before then does not reach this
        // object.
        InputSystem.AddController(this, m_priority);
    }

    void OnDestroy()
    {
        InputSystem.RemoveController(this);
    }
    #endregion

    #region Public Methods
    public void Enable(bool p_enable)
    {
        m_enabled = p_enable;
    }

    #endregion

    #region Private Methods

	/// <summary>
	/// Casts from the main camera through the pointer, up to 500 units, against this object's layer
	/// only. Returns true only if the closest hit owned by an active, m_enabled ElementInteraction
	/// is this one. A child collider counts for the nearest such component on it or its parents.
	/// Returns false when there is no main camera.
	/// </summary>
	bool IsClicked()
	{
		if (Camera.main != null)
		{
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] rh = Physics.RaycastAll (ray,500f,1 << gameObject.layer);
			float minDist = float.MaxValue;
			ElementInteraction best = null;
			// Because the comparison is strict, when two hits are equally distant the one found
			// first wins, and that is the one later in the array.
			for(int n = rh.Length - 1; n >= 0; --n)
			{
				var cast = rh[n];
				var interaction = cast.transform.GetComponentInParent<ElementInteraction>();
				if (interaction != null 
				    	&& interaction.enabled
				    	&& interaction.m_enabled
				    	&& cast.distance < minDist)
				{
					minDist = cast.distance;
					best = interaction;
				}
			}
			return (best == this);
		}

        return false;
	}

    /// <summary>
    /// Raises the pointer down event.
    /// </summary>
    /// <param name="p_alreadyClaim">If set to <c>true</c> p_already claim.</param>
    public void OnPointerDown(bool p_alreadyClaim)
    {
        _timeClick = Time.realtimeSinceStartup;
        _dragged = false;
        _clicked = false;
        // The reset above runs even for an event already claimed, so a press taken by another
        // controller cancels any pending click without firing m_onPointerUp.
        if (!p_alreadyClaim  && IsClicked())
        {
            if (Camera.main != null)
            {
                // Claiming sets the flag that InputSystem passes to the remaining controllers in
                // the same dispatch.
                InputSystem.Claim();

                var pos = Map.MapPositionFromInput(Input.mousePosition);

                _dragged = false;
                _clicked = true;
                _clickPosition = Input.mousePosition;
                _offset = _transform.position - pos;
                // With y zeroed, a drag puts the object at the height returned by
                // Map.MapPositionFromInput and keeps only the horizontal grab offset.
                _offset = new Vector3(_offset.x, 0, _offset.z);
                if (m_onPointerDown != null)
                {
                    m_onPointerDown.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Raises the pointer up event.
    /// </summary>
    /// <param name="p_alreadyClaim">If set to <c>true</c> p_already claim.</param>
    public void OnPointerUp(bool p_alreadyClaim)
    {

        // A click needs the pointer still over this object on release. Example: a press at 10.0 s
        // and a release at 10.3 s gives 0.3 < 0.4, so m_onClick fires; a release at 10.5 s does
        // not fire it. EndInteraction runs in every case.
        if (_clicked && IsClicked())
        {
            if (Time.realtimeSinceStartup - _timeClick < ThresholdTimeClick)
            {
                if (m_onClick != null)
                {
                    InputSystem.Claim();
                    m_onClick.Invoke();
                }
            }
        }

        EndInteraction();
    }

    /// <summary>
    /// Raises the drag event.
    /// </summary>
    /// <param name="p_alreadyClaim">If set to <c>true</c> p_already claim.</param>
    /// <param name="p_clickOriginPosition">P_click origin position.</param>
    public void OnDrag(bool p_alreadyClaim,Vector3 p_clickOriginPosition)
    {
        // Only the first move past the threshold after a press enters here, because _clicked is
        // then cleared. A non-draggable element ends its interaction, firing m_onPointerUp, and
        // ignores the rest of this gesture. A draggable element switches to dragging.
        if (_clicked && Vector3.Distance(_clickPosition, Input.mousePosition) > _thresholdDrag)
        {
            InputSystem.Claim();

            if (!m_draggable)
            {
                EndInteraction();
            }

            if (m_draggable)
            {
                _dragged = true;
            }

            _clicked = false;
        }

        // Each later drag event moves the object and claims the event, so controllers after it in
        // the dispatch see it as claimed.
        if (_dragged)
        {
            InputSystem.Claim();
            if (m_draggable)
            {
                Drag();

                if (m_onDrag != null)
                {
                    m_onDrag.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Drag this instance.
    /// </summary>
    void Drag()
    {
        // Places the transform at the map point under the pointer plus the grab offset saved on
        // press.
        if (Camera.main != null)
        {
            var pos = Map.MapPositionFromInput(Input.mousePosition);
            _transform.position = pos + _offset;
        }
    }

    /// <summary>
    /// Ends the interaction.
    /// </summary>
    void EndInteraction()
    {
        // Fires m_onPointerUp only while an interaction is in progress, so a release without a
        // press on this object raises nothing.
        if (_clicked || _dragged)
        {
            if (m_onPointerUp != null)
            {
                m_onPointerUp.Invoke();
            }

            _clicked = false;
            _dragged = false;
            _offset = Vector3.zero;
        }
    }
	#endregion
}
