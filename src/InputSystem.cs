using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class InputSystem : MonoBehaviour
{
	public static bool m_enabled = true;
    /// static reference to internal component
    private static InputSystem _instance;
    /// This is used by any object to prevent input to propagate
    private bool _alreadyClaimed = false;
    /// The last position of the pointer
    private Vector3 _lastInputPos;
    /// The last number of finger on screen
    private int _lastInputCount;
   
    /// The registered controllers
    private Dictionary<InputPriority, List<IInputController>> _controllers = new Dictionary<InputPriority, List<IInputController>>();
    
    /// The controllers to remove after each input event
    private List<IInputController> _toRemove = new List<IInputController>();
    private static List<RaycastResult> tempRaycastResults = new List<RaycastResult>();
	
	/// <summary>
	/// Pointer travel in pixels needed before a held pointer counts as a drag.
	/// </summary>
	static float _thresholdDrag;

    #region Publics methods

    void Awake()
    {
        // Scales with screen height and clamped DPI, for example 1000 px high at 300 dpi gives 4 *
        // 300 / 250 = 4.8.
        _thresholdDrag = (Screen.height/250f) * Mathf.Clamp(Screen.dpi,250,400) / 250;
        _instance = this;
    }

    /// <summary>
    /// Adds the controller to the input system.
    /// </summary>
    /// <param name="p_controller">P_controller.</param>
    /// <param name="p_priority">P_priority.</param>
    public static void AddController(IInputController p_controller, InputPriority p_priority)
    {
        // Builds a new list instead of appending, so a dispatch loop already holding the old list
        // is not changed during iteration.
        List<IInputController> controllers = new List<IInputController>();
        if (_instance._controllers.ContainsKey(p_priority))
        {
            controllers.AddRange(_instance._controllers[p_priority]);
        }
        controllers.Add(p_controller);

        _instance._controllers[p_priority] = controllers;
    }

    /// <summary>
    /// Removes the controller.
    /// </summary>
    /// <param name="p_controller">P_controller.</param>
    public static void RemoveController(IInputController p_controller)
    {
        if(_instance != null)
        {
            // Removal is deferred to the next dispatch so that controllers can unregister while
            // being iterated.
            _instance._toRemove.Add(p_controller);
        }
    }

    /// <summary>
    /// Claim this instance.
    /// </summary>
    public static void Claim()
    {
        // Later controllers in the same dispatch are told that the input was already taken.
        _instance._alreadyClaimed = true;
    }

    /// <summary>
    /// Points the is over UI.
    /// </summary>
    /// <returns><c>true</c>, if is over UI was pointed, <c>false</c> otherwise.</returns>
    /// <param name="position">Position.</param>
    public static bool PointIsOverUI(Vector2 position)
    {
        PointerEventData ped = new PointerEventData( EventSystem.current);
        ped.position = position;
        tempRaycastResults.Clear();
        EventSystem.current.RaycastAll( ped, tempRaycastResults );
        return (tempRaycastResults.Count > 0);
    }
	
	#endregion

    #region Private methods

	/// <summary>
	/// Update this instance.
	/// </summary>
	public void Update()
	{
        // Get if pointer is on UI
        bool overUI = false;
        overUI = PointIsOverUI(new Vector2(Input.mousePosition.x, Input.mousePosition.y));

        // if not, get if finger is on UI
        bool overUITouch = false;
        if (Input.touchCount > 0)
        {
			foreach(var t in Input.touches)
			{
				if (EventSystem.current.IsPointerOverGameObject(t.fingerId))
				{
					overUITouch = true;
					break;
				}
			}
        }

        // Register the position
		if ( (Input.touchCount < 3)
			&& ((Input.GetMouseButtonDown(0) && (Input.touchCount < 2)) || ((_lastInputCount > 1) && (Input.touchCount == 1))))
        {
            _lastInputPos = Input.mousePosition;
        }

		// If it's not coming from UI input and pos is far enough
        var selectedObject = EventSystem.current.currentSelectedGameObject;
        // Skips game input while a UI element has focus or during gestures with three or more
        // fingers.
        if (selectedObject == null && Input.touchCount < 3)
		{
			// Register last count
			_lastInputCount = Input.touchCount;
            if (Input.GetMouseButtonDown(0))
            {
                if (!overUI && !overUITouch)
                {
                    UpdateInput(InputType.PointerDown);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (!overUI && !overUITouch)
                {
                    UpdateInput(InputType.PointerUp);
                }
            }
            else if ((Input.GetMouseButton(0) && !overUI && !overUITouch) && (Vector3.Distance(_lastInputPos, Input.mousePosition) > _thresholdDrag))
            {
                UpdateInput(InputType.Drag);
            }
        }
    }

    /// <summary>
    /// Updates the input.
    /// </summary>
    /// <param name="p_type">P_type.</param>
    public void UpdateInput(InputType p_type)
    {
		if (m_enabled)
		{
			_alreadyClaimed = false;

			// Remove options
			foreach(var v in _instance._controllers.Values)
			{
				for(int n = 0; n < _toRemove.Count; ++n)
				{
					IInputController controller = _toRemove[n];

					v.Remove(controller);
				}
			}
			_toRemove.Clear();

			// Send events
			for (int p = 6; p >= 0; --p)
			{
				if (_controllers.ContainsKey((InputPriority)p))
				{
					List<IInputController> l = _controllers[(InputPriority)p];
					
					for (int n = 0; n < l.Count; ++n)
					{
						IInputController controller = l[n];
						
						// Every controller is still called after a claim; each one must check the
						// flag itself.
						if (controller != null)
						{
							switch (p_type)
							{
							case InputType.PointerDown:
								controller.OnPointerDown(_alreadyClaimed);
								break;
							case InputType.PointerUp:
								controller.OnPointerUp(_alreadyClaimed);
								break;
							case InputType.Drag:
								controller.OnDrag(_alreadyClaimed, _lastInputPos);
								break;
							}
						}
					}
				}
			}
		}
    }

    #endregion
}
