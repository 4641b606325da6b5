/*
 * Bridges EMPSDK's static calls to the Android Java plugin through Unity's AndroidJavaClass, and
 * relays the plugin's callbacks back to EMPSDK's static events. Awake must run before any static
 * method is used, because it fills the static Java handles, the activity and the callback
 * GameObject that every call reads. Each outgoing method first logs through the plugin's log
 * method, then calls the Java static method of the same name. The instance callbacks each take one
 * string and forward to EMPSDK's dispatchers, which raise the events that game code subscribes to.
 */
using UnityEngine;
using SimpleJSON_EMPSDK;
using System;

public class EMPSDK_Android : EMPSDK {
    static AndroidJavaClass _EMPSDKPlugin;
    static AndroidJavaClass _EMPSDKUnityPlugin;
    static AndroidJavaObject playerActivityContext;

    /// <summary>
    /// Set to this GameObject in Awake; setAppKey sends its name to the plugin, so calling
    /// setAppKey before Awake dereferences null.
    /// </summary>
    static GameObject _callback = null;
	void Awake()
	{
        _callback = this.gameObject;

        _EMPSDKPlugin = new AndroidJavaClass("com.enmasse.emesdk.EMESDK");
        _EMPSDKUnityPlugin = new AndroidJavaClass("com.enmasse.emesdk.UnityPlugin");
        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] Initialized.");

        // Reads the current activity from Unity's player class and then disposes that class
        // handle, since only the activity object is kept.
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        playerActivityContext = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        UnityPlayer.Dispose();
    }

	/// <summary>
	/// Sets the app key. It should be invoked prior to other EMPSDK calls.
	/// </summary>
	/// <param name="appKey">App key.</param>
	public static void setAppKey(string appKey)
	{
		_EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", "[Android] setAppKey");
		// Sends the activity context and the callback object's name with the key, which ties the
		// plugin to this GameObject.
		_EMPSDKUnityPlugin.CallStatic ("setAppKey", appKey, playerActivityContext, _callback.name );		
	}

	/// <summary>
	/// Start session. It should be invoked prior to other EMPSDK calls.
	/// </summary>
	/// <param name="forceUI">If set to <c>true</c> force user interface to show.</param>
	public static void startSession(bool forceUI){
		_EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", "[Android] startSession: " + forceUI);
		_EMPSDKUnityPlugin.CallStatic ("startSession", forceUI);
	}

    public static void registerDeviceToken(string deviceToken) {
        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] registerDeviceToken: " + deviceToken);
        _EMPSDKUnityPlugin.CallStatic ("registerDeviceToken", deviceToken);
    }

    public static void updateTransactionAndroid(string productId, string transactionId, string originalJson, string signature, string transactionState, string purchaseToken, string developerPayload, DateTime time, string error ) {
        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] updateTransactionAndroid: " + productId + "/" + transactionId + "/" + signature );
        // The DateTime is sent as year-month-day text, so its time of day is dropped.
        _EMPSDKUnityPlugin.CallStatic("updateTransactionAndroid", productId, transactionId, originalJson, signature, transactionState, purchaseToken, developerPayload, string.Format("{0:yyyy-MM-dd}", time), error );
    }

    public static void fireEvent(string name, string contents) {
        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] fireEvent: " + name + " contents: " + contents);
        _EMPSDKUnityPlugin.CallStatic ("fireEvent", name, contents);
    }

    public static void fireEvent(string name, string contents, int retryCount) {
        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] fireEvent: " + name + " contents: " + contents + " retryCount: " + retryCount );
        // The retry count goes as a fourth argument, selecting the plugin's fireEvent overload
        // that takes it.
        _EMPSDKUnityPlugin.CallStatic ("fireEvent", name, contents, retryCount);
    }

    // for DEBUG only
    public static void log( string message) {
        _EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", message );
    }

    // INTERNAL
    // Internal Callbacks from Android Plugin
    void _onStartSession (string message) {
        _EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", "[Android] onStartSession");
		EMPSDK._onStartSession( message );
    }

	void _onStartSessionFail (string message) {
        _EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", "[Android] onStartSessionFail");
		// The failure message is not read; the error code passed on is always 0.
		EMPSDK._onStartSessionFail( 0 );
    }

    void _onFireEvent(string message)
    {
        _EMPSDKUnityPlugin.CallStatic ("log", "EMPSDK", "[Android] onFireEvent");
        EMPSDK._onFireEvent( );
    }

    void _onFireEventFail(string message)
    {
        // parse message
        JSONNode json = JSON.Parse(message);
        // The failure details arrive as one JSON string, so error, contents, others and retryCount
        // are read from it by key.
        int error = json["error"].AsInt;
        string contents = json["contents"];
        string others = json["others"];

        // this is retry Count
        int retryCount = json["retryCount"].AsInt;

        _EMPSDKUnityPlugin.CallStatic("log", "EMPSDK", "[Android] onFireEventFail: " + retryCount );
        // The JSON fields contents and others become the second and third handler arguments, in
        // that order.
        EMPSDK._onFireEventFail( error, contents, others, retryCount );
    }
}
