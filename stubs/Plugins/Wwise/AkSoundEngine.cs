// Stand-in for the Wwise sound engine API (AkSoundEngine): nothing is played; every call is accepted,
// recorded in AkSoundEngine.Calls (e.g. "PostEvent Amb_Start Listener") and answered with success.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
	public static readonly List<string> Calls = new List<string>();
	static uint _lastId;

	public static AKRESULT LoadBank(string name, int memPoolId, out uint bankId)
	{
		bankId = ++_lastId;
		Calls.Add("LoadBank " + name);
		return AKRESULT.AK_Success;
	}

	// Returns the playing id.
	public static uint PostEvent(string eventName, GameObject gameObject)
	{
		Calls.Add("PostEvent " + eventName + " " + (gameObject != null ? gameObject.name : "null"));
		return ++_lastId;
	}

	public static AKRESULT SetRTPCValue(string name, float value)
	{
		Calls.Add("SetRTPCValue " + name + " " + value.ToString(CultureInfo.InvariantCulture));
		return AKRESULT.AK_Success;
	}

	public static void StopAll() { Calls.Add("StopAll"); }
}
