/*
 * Passes a response dictionary to a listener. It first adds an "error" entry set to true when
 * "statusCode" parses to a nonzero integer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ParseMethodsTest {
	public static void forgot_password(IDictionary p_response, Action<IDictionary> p_listener)
	{
        Debug.Log(p_response);
        // Throws if statusCode is missing or not an integer.
        if (int.Parse(p_response["statusCode"].ToString()) == (int)0)
		{ 
            p_listener(p_response);

        }
        else
		{
			// Add throws if the response already holds an "error" key.
			p_response.Add("error", true);
			p_listener(p_response);
        }
	}
	
}
