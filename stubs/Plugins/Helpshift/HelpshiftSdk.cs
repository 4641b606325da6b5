// Stand-in for the Helpshift help-desk SDK: the help service can't be reached. Calls are logged; there are
// never unread messages: getNotificationCount returns 0, and an asynchronous count request is answered
// next frame by the message "didReceiveNotificationCount" ("0") sent to the scene's objects, as the native
// bridge does; showFAQs opens nothing, so the session ends at once ("helpshiftSessionEnded").
using System.Linq;
using PluginStandIns;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk _instance;

		public static HelpshiftSdk getInstance() => _instance ?? (_instance = new HelpshiftSdk());

		public void install() { Debug.Log("Helpshift install"); }
		public void install(string apiKey, string domainName, string appId) { Debug.Log("Helpshift install " + domainName + " " + appId); }
		public void registerDeviceToken(string deviceToken) { Debug.Log("Helpshift registerDeviceToken " + deviceToken); }
		public void registerForPush(string gcmId) { Debug.Log("Helpshift registerForPush " + gcmId); }
		public void setUserIdentifier(string userIdentifier) { Debug.Log("Helpshift setUserIdentifier " + userIdentifier); }

		public void showFAQs()
		{
			Debug.Log("Helpshift showFAQs: no help screen here");
			SendToScene("helpshiftSessionEnded", null);
		}

		public int getNotificationCount(bool isAsync)
		{
			if (isAsync) SendToScene("didReceiveNotificationCount", "0");
			return 0;
		}

		static void SendToScene(string message, string value)
		{
			PluginRunner.NextFrame(() =>
			{
				foreach (GameObject go in Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct())
					go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
			});
		}
	}
}
