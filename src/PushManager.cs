/*
 * Keeps the server's push registration in sync with the device. After UserLoginEvent it resets the
 * badge count, then after 3 seconds registers with Google Cloud Messaging. The registration
 * callback passes the result to RequestPushRegistration, which keeps the current token and
 * language in static properties. On success it registers the token with EMPSDK and Helpshift, and
 * it resends the token to the server only when the token or language changed; on failure it
 * removes the stored token.
 */
using UnityEngine;
using System.Collections.Generic;
using EVDENIX.Unity;

public class PushManager : MonoBehaviour {

	#region getters/setters

	public static string DeviceToken { get; set; }
	public static string Language { get; set; }

	#endregion

	#region lifecycle

	private void Awake() {
		// Persists across scene loads so the callbacks and login handler stay registered.
		DontDestroyOnLoad(gameObject);
	}

	private void Start() {
		GoogleCloudMessageService.ActionCMDRegistrationResult += HandleActionCMDRegistrationResult;
		GoogleCloudMessageService.ActionCouldMessageLoaded += OnMessageLoaded;
		NotificationSystem.Subscribe(this, false);
	}

	private void OnDestroy() {
		// Static events would keep calling this object after destruction without these removals.
		GoogleCloudMessageService.ActionCMDRegistrationResult -= HandleActionCMDRegistrationResult;
		GoogleCloudMessageService.ActionCouldMessageLoaded -= OnMessageLoaded;
	}

	#endregion

	#region events

	public void HandleEvent(UserLoginEvent p_event) {
		ResetBadgeCount();
		// Invoke looks the method up by name, so renaming RegisterForRemoteNotifications silently
		// stops registration.
		Invoke("RegisterForRemoteNotifications", 3f);
	}

	#endregion

	private void ResetBadgeCount() {
		var l_badge = new Dictionary<string, object>();
		l_badge.Add("badge", 0);

		RequestManager.BatchEvent("push_device_badge", l_badge, null);
		RequestManager.BatchSend();
	}

	private void RegisterForRemoteNotifications() {
		GoogleCloudMessageService.Instance.InitPushNotifications ();
		GoogleCloudMessageService.Instance.RgisterDevice ();
	}

	private void HandleActionCMDRegistrationResult(GP_GCM_RegistrationResult res) {
		if(res.isSuccess) {
			GoogleCloudMessageService.instance.LoadLastMessage();
			RequestPushRegistration(GoogleCloudMessageService.instance.registrationId, true);
		} else {
			RequestPushRegistration(null, false);
		}
	}

	#region push notifications management

	private void OnMessageLoaded(string msg) {

	}

	private static void RequestPushRegistration(string p_newDeviceToken, bool p_register) {
		
		if (p_register) {			
			var l_token = p_newDeviceToken;

			EMPSDK.registerDeviceToken(l_token);
			HelpshiftManager.RegisterDeviceToken(p_newDeviceToken);

			// Example: stored token A with the same language and new token B queues removal of A,
			// then addition of B, in one BatchSend; the same token and language queue nothing.
			if (p_newDeviceToken != DeviceToken || Language != LanguageManager.CurrentLanguage.ToString()) {

				Language = LanguageManager.CurrentLanguage.ToString();
				// Language is stored before SaveLocal runs, while DeviceToken changes after it.
				Session.UserCurrent.SaveLocal();

				// Remove Token
				if (!string.IsNullOrEmpty(DeviceToken)) {
					var l_removeToken = new Dictionary<string, object>();
					l_removeToken.Add("device_token", DeviceToken);

					RequestManager.BatchEvent("push_device_remove", l_removeToken, null);
				}

				DeviceToken = p_newDeviceToken;

				// Add Current Token
				var l_addToken = new Dictionary<string, object>();
				l_addToken.Add("language", Language.ToLower());
				l_addToken.Add("device_token", DeviceToken);
				l_addToken.Add("device_type", "android");

				RequestManager.BatchEvent("push_device_add", l_addToken, null);
				RequestManager.BatchSend();
			}

		} else {
			var l_delete = new Dictionary<string, object>();
			l_delete.Add("device_token", DeviceToken);

			RequestManager.BatchEvent("push_device_remove", l_delete, null);
			RequestManager.BatchSend();

			DeviceToken = null;
		}
	}

	#endregion
}
