/*
 * Queues one "forgot_password" batch request at startup, flushes it at once and logs the outcome
 * reported to Handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EVDENIX.Unity;

public class RequestTest: MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
		var data = new Dictionary<string, object>();
		data.Add("email", "user@mail.example");

		RequestManager.BatchEvent("forgot_password", data, Handler);
		RequestManager.BatchSend();
    }
	
	/// <summary>
	/// On failure, a null payload is logged as a general error; otherwise the payload's
	/// "statusMessage" entry is printed.
	/// </summary>
	public void Handler(IDictionary p_values, bool p_success)
	{
		if(p_success)
		{
			Debug.Log("Succeed");
		}
		else
		{
			if(p_values == null)
			{
				Debug.Log("Failed General error");
				return;
			}
			
			Debug.Log("Failed " + p_values["statusMessage"]);
		}

	}

    // Update is called once per frame
    void Update()
    {

    }
}
