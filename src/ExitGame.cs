/*
 * Closes every open popup and then quits the application, in that order.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour {

    public void Exit()
    {
        PopupSystem.CloseAllPopups();
		Application.Quit();
	}
}
