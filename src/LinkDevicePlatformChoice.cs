/*
 * Lets the player pick the platform the old account lives on. The Apple and computer choices hide
 * this chooser and open the old-device screen for GameCenter or EME, while the Android choice only
 * shows a localized error and stays here.
 */
using EVDENIX;
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LinkDevicePlatformChoice : MonoBehaviour
{
	public LinkOldDeviceDisplay m_oldDeviceContainer;

	public void ChooseApplePlatform()
	{
		ShowOldDeviceContainer(LinkOldDeviceDisplay.TargetPlatform.GameCenter);
	}

	public void ChooseAndroidPlatform()
	{
		ErrorDisplay errorPopup = ErrorDisplay.ShowErrorPopup();
		errorPopup.SetErrorString(LanguageManager.GetStringForKey("settings.linkdevice.badPlatformGP"));
	}
	
	public void ChooseComputerPlatform()
	{
		ShowOldDeviceContainer(LinkOldDeviceDisplay.TargetPlatform.EME);
	}

	private void ShowOldDeviceContainer(LinkOldDeviceDisplay.TargetPlatform p_platform)
	{
		gameObject.SetActive(false);
		m_oldDeviceContainer.Display(p_platform);
	}
}
