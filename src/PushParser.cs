/*
 * Reads a push payload, switching to its nested "info" dictionary when present, then tests whether
 * its origin is "helpshift".
 */
using System.Collections;

public static class PushParser {
	public static void ParsePush(IDictionary p_pushInfo, bool p_launchedWith) {
		
		if (p_pushInfo.Contains("info")) {
			p_pushInfo = p_pushInfo["info"] as IDictionary;
		}
		
		if (p_pushInfo.Contains("origin") && p_pushInfo["origin"].ToString() == "helpshift") {
		}
	}
	
	private static void ParseOpenViewPush(IDictionary p_viewDic) {
	}
}
