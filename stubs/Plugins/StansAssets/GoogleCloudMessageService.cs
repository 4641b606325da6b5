// Stand-in for Stan's Assets Google Cloud Messaging service: registration succeeds on the next frame with
// a device token made once per run; there are no push messages (LoadLastMessage answers with "").
using System;
using PluginStandIns;
using UnityEngine;

public class GP_GCM_RegistrationResult
{
	public GP_GCM_RegistrationResult(bool isSuccess) { this.isSuccess = isSuccess; }
	public bool isSuccess { get; }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	static readonly string DeviceToken = "standin-" + Guid.NewGuid().ToString("N");

	public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;
	public static event Action<string> ActionCouldMessageLoaded;

	public string registrationId { get; private set; }

	public void InitPushNotifications() { Debug.Log("GCM InitPushNotifications"); }

	public void RgisterDevice()
	{
		PluginRunner.NextFrame(() =>
		{
			registrationId = DeviceToken;
			ActionCMDRegistrationResult?.Invoke(new GP_GCM_RegistrationResult(true));
		});
	}

	public void LoadLastMessage()
	{
		PluginRunner.NextFrame(() => ActionCouldMessageLoaded?.Invoke(string.Empty));
	}
}
