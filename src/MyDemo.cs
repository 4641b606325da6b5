/*
 * Shows the expected call order: subscribe to EMPSDK's events, set the app key, then start the
 * session. A sample event is fired once the session starts.
 */
using UnityEngine;

public class MyDemo : MonoBehaviour {
	// Use this for initialization
	void Start () {
		// Handlers are attached before the session starts so its callback is not missed.
		RegisterCallbacks();
		EMPSDK.setAppKey("YOUR_APP_KEY");
		EMPSDK.startSession(true);
	}
	
	void RegisterCallbacks() {
		EMPSDK.handlerStartSession += this.onStartSession;
		EMPSDK.handlerStartSessionFail += this.onStartSessionFail;
		EMPSDK.handlerFireEvent += this.onFireEvent;
		EMPSDK.handlerFireEventFail += this.onFireEventFail;
	}
	
	void onStartSession(string message) {
		EMPSDK.fireEvent( "Sample Event", "{'hello':'world'}" );
	}
	
	void onStartSessionFail(int error) {
	}
	
	void onFireEvent() {
		
	}
	
	void onFireEventFail(int error, string name, string contents, int retryCount) {
		// The received count is passed back unchanged, so retrying stops only once a failure
		// reports a count of 3 or more.
		if (retryCount < 3) {
			EMPSDK.fireEvent(name, contents, retryCount);
		}
	}

	void onAndroidGCMTokenReady() {
		string deviceToken = "device token acquired";
		EMPSDK.registerDeviceToken( deviceToken );
	}
}
