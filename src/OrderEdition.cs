using UnityEngine;
using System;
using EVDENIX.Unity;

/// <summary>
/// Order edition.
/// Control what is displayed by an order gradient (waypoint or order onmap element in squad editor)
/// Also allow draging of the attached element to change the squad order
/// </summary>
public class OrderEdition : MonoBehaviour {

    //-------------------------
    // Static variable
    //-------------------------
    public static float m_minDistanceToEnableWaypoint = 10;


    // Linked squad
    private Squad _squad;
    private Transform _transform;
    private ElementInteraction _interaction;

    // Display
    public bool m_isWaypoint;
    public Texture m_iconTimer;
    public MeshRenderer m_iconBanner;
    public Animator m_animator;
    public Animator m_animatorWaypoint;
    public Transform m_aiSprite;
    public GameObject m_selection;
    public MeshRenderer m_selectionRenderer;
    private bool _selectionHighlighted;
    private TimerContainer _timerContainer;
    private bool _disabled;
    private GameObject _selectionFx;



    //-------------------------------------------------------------------
    //                               PROPERTIES
    //-------------------------
    // InsideSquad
    //-------------------------
    // Check if the element is inside the squad selection (used when the track is dropped to cancel it, or when the waypoint is dropped to remove it)
    private bool InsideSquad {
        get {
            // The zone is 2.2 times the squad base radius; dropping the banner inside it cancels
            // the order or removes the waypoint.
            return Vector3.Distance(_squad.Position, _transform.position) < _squad.RadiusBase * 2.2f;
        }
    }

    //-------------------------------------------------------------------
    //                               UNITY
    //-------------------------
    // Awake
    //-------------------------
    private void Awake() {
        _transform = transform;
        _interaction = GetComponent<ElementInteraction>();
        _timerContainer = GetComponent<TimerContainer>();
    }

    //-------------------------
    // Start
    //-------------------------
    private void Start() {
        NotificationSystem.Subscribe(this);
        UpdateDisplay();
    }



    //-------------------------------------------------------------------
    //                               EVENTS HANDLING
    //-------------------------
    // HandleEvent
    //-------------------------
    public void HandleEvent(AssignUnitEvent p_event) {
        if (p_event.m_unit.m_unitData.m_isHero) {
            UpdateSelectionFx();
        }
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when a squadEditionEvent is emited
    // Update if the orderEdition is concerned
    public void HandleEvent(SquadEditionEvent p_event) {
        // Only the squad that was edited moves its handle, but every handle refreshes its display.
        if (p_event.m_squad == _squad) {
            UpdateOrder();
        }
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when a squadSelectionEvent is emitted
    public void HandleEvent(SquadSelectionEvent p_event) {
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when an orderSelectionEvent is emitted
    public void HandleEvent(OrderSelectionEvent p_event) {
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when an orderEditionEvent is emitted
    public void HandleEvent(OrderEditionEvent p_event) {
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when a squadBonusSelectionEvent is emited
    public void HandleEvent(SquadBonusSelectionEvent p_event) {
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when a timerUpdateEvent is emited
    public void HandleEvent(TimerUpdateEvent p_event) {
        UpdateDisplay();
    }

    //-------------------------
    // HandleEvent
    //-------------------------
    // Called when an orderOptionCloseEvent is emited
    public void HandleEvent(OrderOptionCloseEvent p_event) {
        UpdateDisplay();
    }

    //-------------------
    // AnimateSelection
    //-------------------
    // Play the selection animation
    public void AnimateSelection(bool p_animate) {
        Animator animator = m_selection.GetComponent<Animator>();
        if (p_animate) {
            _selectionHighlighted = true;
        	m_selection.SetActive(true);
        	animator.SetBool("AnimateEffect", true);
        } else {
            _selectionHighlighted = false;
            m_selection.SetActive(false);
            animator.SetBool("AnimateEffect", false);
        }
    }

    //-------------------
    // OpenOrderOption
    //-------------------
    // Open popup containing picto of deploy option and of timer option
    public void OpenOrderOption() {
        // The options popup opens only for a banner dropped away from its squad.
        if (!InsideSquad && _timerContainer != null) {
            _timerContainer.OpenOrderOption();
        }
    }


    //--------------------------------------------------------------------------
    // SetSquad
    //-------------------
    // Set the gradient squad
    // If the squad has no order, disabled the transform
    public void SetSquad(Squad p_squad) {
        _squad = p_squad;
        if (m_aiSprite != null) {
            m_aiSprite.localScale = new Vector3(Session.Data.m_aiRange, Session.Data.m_aiRange, Session.Data.m_aiRange);
        }
        // A squad without an order gets its handle parked on the squad; one with an order gets the
        // handle moved to its destination.
        if (_squad.m_order == null) {
            EnableOrder(false);
        } else {
            EnableOrder(true);
        }
        UpdateOrder();
        UpdateSelectionFx();
    }

    private void UpdateSelectionFx() {
        if (_selectionFx != null) {
            Destroy(_selectionFx);
        }
        // Only banner handles, not waypoint ones, show the hero's destination effect; the old
        // effect is destroyed first, so there is only ever one.
        if (!m_isWaypoint && m_selection != null && _squad != null && _squad.m_hero != null && _squad.m_hero.m_pathDestination != null) {
            _selectionFx = Instantiate(_squad.m_hero.m_pathDestination);
            _selectionFx.transform.SetParent(m_selection.transform, false);
        }
    }

    // Selected is true when:
    // - The squad of the handle is selected
    // - Or the squad order of the handle is selected
    // - Or the squad has no order and the handle is highlighted
    // - Or the squad bonus selected is attached to the squad
    private bool Selected {
        get {
            return ((_squad != null &&
            (Squad.Selected == _squad
            || (_squad.m_order != null && _squad.m_order == Order.Selected)
            || (_squad.m_order == null && _selectionHighlighted)
            || (SquadBonus.Selected != null && _squad == SquadBonus.Selected.m_squad))));
        }
    }

    private void UpdateTimer(bool p_offset) {
        if (_timerContainer != null) {
            _timerContainer.DisplayTime(Selected, p_offset);
        }
    }

    public void UpdateDisplay(Notification p_notification = null) {
        // Dragable
        if (_squad != null && _interaction != null) {
            // Dragging follows the squad's CanEditOrder on every refresh.
            _interaction.m_draggable = _squad.CanEditOrder;
        }

        // AI sprite
        if (m_aiSprite != null) {
            // The AI range sprite shows only after the tutorial, while editing the passive plan,
            // for the order that is selected.
            m_aiSprite.gameObject.SetActive(Session.UserCurrent.TutoState == TutorialState.Done && Session.State == UserState.EditingPassive && _squad != null && _squad.m_order != null && _squad.m_order == Order.Selected);
        }

        // Selection
        if (m_selection != null) {
            m_selection.SetActive(Selected);
            if (m_selectionRenderer != null && _squad.m_hero != null) {
                m_selectionRenderer.material.SetColor("_OuterColor", _squad.m_hero.m_heroBannerColor);
            }
        }

        UpdateTimer(false);

        // Icon
        if (m_isWaypoint) {
            if (_squad != null && _squad.m_order != null && m_animatorWaypoint.gameObject.activeInHierarchy) {
                if (_squad.m_order.m_waypointEnabled) {
                    m_animatorWaypoint.SetBool("HasOrder", true);
                } else {
                    m_animatorWaypoint.SetBool("HasOrder", false);
                }
            }
        } else {
            if (m_iconBanner != null) {
                // The icon is cleared first. A timer icon wins over the first unit's banner icon
                // when the trigger time is above 0.
                m_iconBanner.material.SetTexture("_IconTex", null);
                if (_squad != null && _squad.m_order != null) {
                    if (_squad.m_order.m_timer.m_triggerTime > 0 && m_iconTimer != null) {
                        m_iconBanner.material.SetTexture("_IconTex", m_iconTimer);
                    } else if (_squad.m_units.Count > 0 && _squad.m_units[0].m_iconBanner != null) {
                        m_iconBanner.material.SetTexture("_IconTex", _squad.m_units[0].m_iconBanner);
                    }
                }
            }
        }
    }

    private void EnableOrder(bool p_enable) {
        if (p_enable) {
            if (_squad.m_order.m_transformDestination == null) {
                _squad.m_order.m_transformDestination = _transform;
            }
            // The handle is detached from the squad so it stays at the destination while the squad
            // moves.
            _transform.parent = null;
            _transform.position = _squad.m_order.m_destination;

            if (_timerContainer != null) {
                _timerContainer.Init(_squad.m_order.m_timer);
            }
            _squad.m_order.m_dirty = true;
        } else {
            if (_timerContainer != null) {
                _timerContainer.Init(null);
            }

            // The handle is put back under the squad selection, one unit beyond the base radius.
            _transform.SetParent(_squad.m_group.m_selection.m_root, true);
            // With an order still present, dragging is turned off and the cancel animation plays
            // before the order is removed.
            if (_squad.m_order != null) {
                _interaction.m_draggable = false;
                _transform.localPosition = new Vector3(0, 0, _squad.RadiusBase + 1);
                if (m_animator != null) {
                    m_animator.SetBool("CancelOrder", true);
                }
            }

            _squad.RemoveOrder();
        }
    }

    //-------------------
    // Select
    //-------------------
    // OnButtonDown
    // Create the order
    public void Select() {
        AudioGlobalEmitter.PostEvent("Action_BannerTaken", this.gameObject);
        if (_squad != null && m_animator != null) {
            // The order is created at the handle's current spot on press, so a drag always has an
            // order to update.
            _squad.SetOrder(_transform.position, m_isWaypoint);
            EnableOrder(true);
            Order.Selected = _squad.m_order;
            m_animator.SetBool("IsMoving", true);
            UpdateTimer(!m_isWaypoint);
        }
    }

    public void Click() {
        if (_squad.m_order == null && Session.UserCurrent.TutoState == TutorialState.Done) {
            Tutorial.DisplayInfo("order.info", true, Color.white, true, false);
        }
    }

    //-------------------
    // Unselect
    //-------------------
    // OnButtonUp
    // Validate destination
    public void Unselect() {
        if (m_animator != null) {
            m_animator.SetBool("IsMoving", false);
        }
        // While the order options popup is open, the order stays selected and the banner sound and
        // cancel reset are skipped.
        if (OrderOptionSystem.State == PopupState.Closed) {
            Order.Selected = null;
            if (m_animator != null) {
                m_animator.SetBool("CancelOrder", false);
            }
            AudioGlobalEmitter.PostEvent("Action_BannerPut", this.gameObject);
        }
        UpdateTimer(false);
        // Dropping inside the squad zone clears the timer and removes the order or waypoint, then
        // re-parks the handle.
        if (InsideSquad) {
            if (_timerContainer != null) {
                _timerContainer.Init(null);
            }
            Remove();
            UpdateOrder();
            UpdateDisplay();
        }
    }

    //-------------------
    // UpdateOrder
    //-------------------
    // Update the order position if it exist, or set the handle on the current squad position
    public void UpdateOrder() {
        if (_squad.m_order == null && _squad.m_group != null) {
            _transform.SetParent(_squad.m_group.m_selection.m_root, true);
            _transform.localPosition = new Vector3(0, 0, _squad.RadiusBase + 1);
        }
    }

    //-------------------
    // ForcePosition
    //-------------------
    public void ForcePosition(Vector3 p_newPosition) {
        if (_squad != null) {
            _transform.position = p_newPosition;
            // The new spot is applied as a drag and then as a drop, so the same drop rules apply.
            SetOrderPosition();
            Unselect();
        }
    }

    //-------------------
    // SetOrderPosition
    //-------------------
    // Update the data
    // Set visual position on navmesh
    private void SetOrderPosition() {
        // The handle is snapped to the "Walkable" navmesh before the order data is written.
        _transform.position = Map.NavMeshPositionFromMapPosition(_transform.position, "Walkable");
        // A waypoint handle only moves the waypoint; the order, selection and timer are left
        // alone.
        if (!m_isWaypoint) {
            _squad.SetOrder(_transform.position, m_isWaypoint);
            if (_squad.m_order != null) {
                Order.Selected = _squad.m_order;
            }
            EnableOrder(true);
            UpdateTimer(true);
        } else {
            _squad.SetOrder(_transform.position, m_isWaypoint);
        }
    }

    //-------------------
    // Drag
    //-------------------
    // OnButtonPress
    // Update the squad position while the person holds down the waypoint
    public void Drag() {
        if (_squad != null && _squad.CanEditOrder) {
            SetOrderPosition();
        }
    }

    //-------------------
    // Remove
    //-------------------
    // Remove order data
    // Destroy the order graphical waypoint if it was one
    public void Remove() {
        // A banner handle drops the whole order, while a waypoint handle only turns the waypoint
        // off and keeps the destination.
        if (!m_isWaypoint) {
            _squad.RemoveOrder();
        } else {
            _squad.m_order.RemoveWaypoint(_squad);
        }
    }
}
