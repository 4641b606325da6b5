/*
 * Waits, checking at each end of frame, until PathManager is initialized, then polls reports
 * forever. A full refresh runs every 100 seconds while the user is logged in and past the
 * tutorial; otherwise the condition is checked again every 5 seconds.
 */
using UnityEngine;
using System.Collections;

public class ReportPullSystem : MonoBehaviour
{
    IEnumerator Start()
    {
        do
        {
            yield return new WaitForEndOfFrame();
        }
        while (PathManager.IsInitialized == false);

        StartCoroutine(UpdateReportPull());
    }
	
	void OnDestroy ()
	{
		StopAllCoroutines ();
	}

	IEnumerator UpdateReportPull ()
	{
		while(true)
		{ 
			if( Session.UserCurrent.TutoState == TutorialState.Done && 
			    Session.UserCurrent.LoginState == LoginStatus.IsLogged )
			{
				// A null map asks for reports in general rather than for one map.
				Session.RefreshReport (null);
				yield return new WaitForSeconds (100);
			}
			else
			{
                yield return new WaitForSeconds (5);
            }
		}
	}
}
