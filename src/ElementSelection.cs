/*
 * Shows an optional selection object and sets the animator's IsSelected flag on select, reversing
 * both on unselect; the animator is touched only while it is active and enabled.
 */
using UnityEngine;

public class ElementSelection : MonoBehaviour {

	public GameObject m_selection;
	public Animator m_animator;

    public void Select()
    {
		if (m_selection != null)
		{
			m_selection.SetActive(true);
		}
		if (m_animator != null && m_animator.isActiveAndEnabled)
		{
			m_animator.SetBool("IsSelected",true);
		}
    }

    public void Unselect()
    {
		if (m_animator != null && m_animator.isActiveAndEnabled)
		{
			m_animator.SetBool("IsSelected",false);
		}
		if (m_selection != null)
		{
			m_selection.SetActive(false);
		}
    }

}
