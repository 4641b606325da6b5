using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows how many units of a type the user can still place, on a unit card.
/// </summary>
public class UnitStockDisplay : MonoBehaviour
{
	public GameObject m_stockRoot;
	public Text m_stockLabel;

	/// <summary>
	/// The count leaves out the units the army being edited already uses, as Roster.HasUnit counts
	/// them. Hidden without a unit, without stock, or when p_displayStock is false.
	/// </summary>
	public void SetUnitData(UnitData p_unit, bool p_displayStock)
	{
		bool display = p_displayStock && p_unit != null && Roster.GetStock(p_unit) != null;

		if (m_stockRoot != null)
		{
			m_stockRoot.SetActive(display);
		}

		if (m_stockLabel != null)
		{
			if (display)
			{
				Army army = Session.UserArmy;
				int available = Session.UserCurrent.UnitRoster.NumberOfUnit(p_unit, true, army != null ? army.m_map : null);
				m_stockLabel.text = available.ToString();
			}
			else
			{
				m_stockLabel.text = string.Empty;
			}
		}
	}
}
