/*
 * Declares empty versions of EMPSDK's calls with the same signatures as the Android bridge, so
 * calls through this class do nothing and raise none of EMPSDK's events.
 */
using UnityEngine;
using System;
using EVDENIX;

public class EMPSDK_UnityEditor : EMPSDK {
    public static void setAppKey(string appKey) {
    }
    public static void startSession(bool forceUI) {
    }
    public static void registerDeviceToken(string deviceToken) {
    }

    public static void updateTransactionAndroid(string productId, string transactionId, string originalJson, string signature, string transactionState, string purchaseToken, string developerPayload, DateTime time, string error) {
    }
    public static void fireEvent(string name, string contents) {
    }
    public static void fireEvent(string name, string contents, int retryCount) {
    }
    public static void log(string message) {
    }
}
