/*
 * Event object carrying one flag that says whether to delete.
 */
using UnityEngine;

public class EditMultiplanEvent
{
    public EditMultiplanEvent(bool p_delete)
    {
        m_delete = p_delete;
    }

    public bool m_delete;
}
