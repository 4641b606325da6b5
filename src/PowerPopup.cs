/*
 * Instantiates a popup prefab and passes this object's PowerInfo to the popup's own
 * PowerInfoDisplay. It requires a PowerInfoDisplay on this object whose info has been set.
 */
using UnityEngine;
using EVDENIX.Unity;


/// <summary>
/// Display power popup
/// </summary>
public class PowerPopup : MonoBehaviour
{
	public GameObject m_popup;


	public void Display()
	{
		var powerInfoDisplay = GetComponent<PowerInfoDisplay>();
		if (powerInfoDisplay != null && powerInfoDisplay.m_powerInfo != null)
		{
			GameObject popup = Instantiate(m_popup);
			PowerInfoDisplay displayComponent = popup.GetComponent<PowerInfoDisplay>();

			if (displayComponent != null)
				displayComponent.SetPowerInfo(powerInfoDisplay.m_powerInfo);
		}
	}
}
