using EVDENIX;
using UnityEngine;
using UnityEngine.UI;

public class LinkDeviceDisplay : MonoBehaviour
{
	public GameObject m_choiceContainer;			//container main asking the user the case he's in (from old device or on a new one)
	public GameObject m_platformChoiceContainer;	//container helping to chose an account to transfer from
	public LinkNewDeviceDisplay m_newDeviceContainer;
	
	/// <summary>
	/// From the new device, the user types a code that was generated on the old device.
	/// </summary>
	public void DisplayNewDeviceContainer()
	{
		m_choiceContainer.SetActive(false);
		m_newDeviceContainer.Display();
	}
	
	/// <summary>
	/// From the old device, a platform is picked first, then a code is generated.
	/// </summary>
	public void DisplayOldDeviceContainer()
	{
		m_choiceContainer.SetActive(false);
		m_platformChoiceContainer.SetActive(true);
	}
}
