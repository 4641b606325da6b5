/*
 * Carries the selected object and the cell identifier that selection displays compare against
 * their own.
 */
using UnityEngine;

public class CellSelectionEvent 
{
    public object m_object;
    public string m_cellIdentifier;

    public CellSelectionEvent(object p_objectSelected, string p_cellIdentifier)
    {
        m_object = p_objectSelected;
        m_cellIdentifier = p_cellIdentifier;
    }
}
