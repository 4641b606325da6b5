/*
 * Tracks whether a cell is selected and shows or hides its selection objects to match. Select
 * marks this cell and publishes a CellSelectionEvent. Each display that receives it through
 * HandleEvent, has the same identifier and has single selection set marks itself selected only if
 * its object matches. Selecting one cell therefore deselects its peers. Unselect changes only this
 * display and publishes nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class CellSelectionDisplay : MonoBehaviour 
{
    public bool m_singleSelection;
    public string m_cellIdentifier;
    public object m_object;
    public List<GameObject> m_selectionObjects;
    public bool m_showSelection = true;

    public bool Selected
    {
        get;
        private set;
    }

    void Awake()
    {
        NotificationSystem.Subscribe(this);
    }

    public void HandleEvent(CellSelectionEvent p_event)
    {
        if ((p_event.m_cellIdentifier == m_cellIdentifier) && m_singleSelection)
        {
            // Comparison of two object references is reference equality, so two separately boxed
            // values such as 5 and 5 do not match.
            SetSelected(p_event.m_object == m_object);
        }
    }

    public void Select()
    {
        SetSelected(true);
        NotificationSystem.Publish(new CellSelectionEvent(m_object,m_cellIdentifier));
    }

    public void Unselect()
    {
        SetSelected(false);
    }

    void SetSelected(bool p_selected)
    {
        Selected = p_selected;
        if (m_showSelection)
        {
            for (int n = 0; n < m_selectionObjects.Count; ++n)
            {
                var obj = m_selectionObjects[n];
                obj.SetActive(p_selected);
            }
        }
    }
}
