/*
 * Creates a harvest button from the "CampHarvestButton" prefab and wires the given action to its
 * click. SetMine binds a mine and refreshes it. The button is hidden while no mine is set or the
 * mine is under construction, shows the mine's currency icon, and turns red when the user's bank
 * is full for that mine's type.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HarvestButtonDisplay : MonoBehaviour
{
	public Image m_harvestBackgroundImage;
	public Image m_harvestIcon;

	private Mine _mine;

	public static HarvestButtonDisplay Create(Transform p_parent, Vector3 p_localPosition, Action p_action)
	{
		GameObject instance = Instantiate(Resources.Load<GameObject>("CampHarvestButton")) as GameObject;
		HarvestButtonDisplay display = instance.GetComponent<HarvestButtonDisplay>();
		// Parenting keeps world position, then localPosition overrides it with the requested
		// offset.
		instance.transform.SetParent(p_parent, true);
		instance.transform.localPosition = p_localPosition;

		Button button = display.GetComponentInChildren<Button>();
		if (button != null && p_action != null)
		{
			button.onClick.AddListener(() => p_action());
		}

		return display;
	}

	public void SetMine(Mine p_mine)
	{
		_mine = p_mine;
		UpdateDisplay();
	}

	public void UpdateDisplay()
	{
		gameObject.SetActive(_mine != null && !_mine.InConstruction);

		if (m_harvestIcon != null && _mine != null)
		{
			m_harvestIcon.sprite = Money.Icon(_mine.Data.m_currency);
		}

		// m_harvestBackgroundImage is used without a null check, so it must be assigned.
		if (_mine != null && Session.UserCurrent.Bank.IsFull(_mine.m_type))
		{
			m_harvestBackgroundImage.color = Color.red;
		}
		else
		{
			m_harvestBackgroundImage.color = Color.white;
		}
	}
}
