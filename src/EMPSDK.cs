using UnityEngine;
using System;

/// <summary>
/// EMPSDK UnityManager is responsible for receive callbacks from native iOS or Android plugin.
/// </summary>
public class EMPSDK : MonoBehaviour {

    /// <summary>
    /// Game can register itself or by other class method to be called when _onStartSession() is invoked
    /// </summary>
	public static event Action<string> handlerStartSession;
	/// <summary>
	/// The Android bridge always raises this with 0 and drops the native message.
	/// </summary>
	public static event Action<int> handlerStartSessionFail;
	public static event Action handlerFireEvent;
	/// <summary>
	/// Arguments are error, two strings and retryCount, in the order parsed from the native failure
	/// JSON.
	/// </summary>
	public static event Action<int, string, string, int> handlerFireEventFail;

	/// <summary>
	/// Sets the app key. It should be invoked prior to other EMPSDK calls.
	/// </summary>
	/// <param name="appKey">App key.</param>
	public static void setAppKey(string appKey){
		// Every call goes straight to EMPSDK_Android, so its Awake must have run first or its
		// static plugin fields are still null.
		EMPSDK_Android.setAppKey(appKey);	
	}

	/// <summary>
	/// Start session. It should be invoked prior to other EMPSDK calls.
	/// </summary>
	/// <param name="forceUI">If set to <c>true</c> force user interface to show.</param>
	public static void startSession(bool forceUI){
		EMPSDK_Android.startSession(forceUI);		
	}

	/// <summary>
	/// Registers the device token.
	/// </summary>
	/// <param name="deviceToken">Device token.</param>
    public static void registerDeviceToken(string deviceToken) {
        EMPSDK_Android.registerDeviceToken(deviceToken);
    }

	/// <summary>
	/// Updates the transaction android.
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	/// <param name="transactionId">Transaction identifier.</param>
	/// <param name="originalJson">Original json.</param>
	/// <param name="signature">Signature.</param>
	/// <param name="transactionState">Transaction state.</param>
	/// <param name="purchaseToken">Purchase token.</param>
	/// <param name="developerPayload">Developer payload.</param>
	/// <param name="time">Time.</param>
	/// <param name="error">Error.</param>
    public static void updateTransactionAndroid(string productId, string transactionId, string originalJson, string signature, string transactionState, string purchaseToken, string developerPayload, DateTime time, string error) {
        // Only the date part of time reaches native code, as yyyy-MM-dd.
        EMPSDK_Android.updateTransactionAndroid(productId, transactionId, originalJson, signature, transactionState, purchaseToken, developerPayload, time, error );
    }

    /// <summary>
    /// Fires the event.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="contents">Contents.</param>
    public static void fireEvent(string name, string contents) {
        EMPSDK_Android.fireEvent(name, contents);
    }

	/// <summary>
	/// Fires the event.
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="contents">Contents.</param>
	/// <param name="retryCount">Retry count.</param>
	public static void fireEvent(string name, string contents, int retryCount) {
        // Failure callbacks carry a retryCount back so handlers can decide whether to resend.
        EMPSDK_Android.fireEvent(name, contents, retryCount);
    }

	/// <summary>
	/// for DEBUG only
	/// </summary>
	/// <param name="message">Message.</param>
	public static void log(string message){
		EMPSDK_Android.log (message);
	}

	// CALLERS -- Android/iOS should call these methods.

	public static void _onStartSession( string response ) {

		// An event with no subscribers is null, and invoking it would throw.
		if ( null != handlerStartSession )
		{
			handlerStartSession( response );
		}
	}

	public static void _onStartSessionFail( int error ) {

		if ( null != handlerStartSessionFail )
		{
			handlerStartSessionFail( error );
		}
	}

	public static void _onFireEvent() {

		if ( null != handlerFireEvent )
		{
			handlerFireEvent();
		}
	}

	/// <summary>
	/// The second and third values are the parsed "contents" and "others" fields, passed through in
	/// that order.
	/// </summary>
	public static void _onFireEventFail( int error, string contents, string others, int retryCount ) {

		if ( null != handlerFireEventFail )
		{
			handlerFireEventFail( error, contents, others, retryCount );
		}
	}
}
