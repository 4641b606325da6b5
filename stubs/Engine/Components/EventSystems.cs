// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem, event data, EventTrigger, handler interfaces).
// There is no pointer device: UI raycasts hit nothing; a click is made by calling a handler (or UnityEvent.Invoke).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int index;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;

        // Unity sets current when an EventSystem is enabled; here the one set last, else the first live one.
        public static EventSystem current
        {
            get
            {
                if (s_current && s_current.isActiveAndEnabled) return s_current;
                foreach (EventSystem es in FindObjectsOfType<EventSystem>())
                    if (es.isActiveAndEnabled) return s_current = es;
                return null;
            }
            set => s_current = value;
        }

        GameObject m_CurrentSelected;
        public GameObject currentSelectedGameObject => m_CurrentSelected ? m_CurrentSelected : null;
        /// <summary>
        /// The new selection is only stored. Unity's SetSelectedGameObject also sends OnDeselect to
        /// the old selection and OnSelect to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;

        // No pointer is ever over the UI, and UI raycasts find nothing (nothing is laid out on a screen).
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }

    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select,
        Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    /// <summary>
    /// Only IPointerClickHandler is declared, and only down, up, click and drag entries are
    /// dispatched, by direct calls. Unity's EventTrigger implements the handler interfaces for
    /// every EventTriggerType, so entries of other types never fire here.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates = new List<Entry>();
        public List<Entry> triggers { get => m_Delegates ??= new List<Entry>(); set => m_Delegates = value; }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry e in triggers.ToArray())
                if (e != null && e.eventID == id) e.callback?.Invoke(eventData);
        }

        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }
}
