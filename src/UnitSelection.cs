using UnityEngine;

/// <summary>
/// Picking area and focus marker of one unit. The picking area is a collider on the "Unit" layer
/// that GroupSelectionSystem raycasts: it is on only while the unit's group can be selected, with
/// a radius of the unit size times the group collider coefficient (never below its own radius).
/// </summary>
public class UnitSelection : MonoBehaviour
{
	[HideInInspector]
	public Unit m_unit;

	public SphereCollider m_selectableArea;
	public GameObject m_focus;
	public Animator m_focusAnimator;

	private float _baseRadius;

	public void Init()
	{
		if (m_selectableArea != null)
		{
			_baseRadius = m_selectableArea.radius;
		}
		Animate(false);
		UpdateSelectableArea();
	}

	public void UpdateSelectableArea()
	{
		if (m_selectableArea != null && m_unit != null)
		{
			bool selectable = m_unit.m_group != null && m_unit.m_group.CanBeSelected && !m_unit.HasFlag(UnitFlag.Dead);
			m_selectableArea.enabled = selectable;
			if (selectable)
			{
				m_selectableArea.radius = Mathf.Max(_baseRadius, m_unit.m_unitData.m_size * Session.Data.m_colliderUnitCoefGroup);
			}
		}
	}

	/// <summary>
	/// Shows or hides the focus marker (tutorial focus on a squad).
	/// </summary>
	public void Animate(bool p_animate)
	{
		if (m_focus != null)
		{
			m_focus.SetActive(p_animate);
		}
		if (m_focusAnimator != null && m_focusAnimator.gameObject.activeInHierarchy)
		{
			m_focusAnimator.SetBool("Animate", p_animate);
		}
	}
}
