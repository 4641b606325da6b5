/*
 * Exposes PopupSystem.CloseAllPopups as a parameterless instance method that a component reference
 * can call.
 */
using UnityEngine;

public class CloseAllPopups: MonoBehaviour
{
	#region Public Methodss

	public void Close()
	{
		PopupSystem.CloseAllPopups();
	}
	#endregion
}
