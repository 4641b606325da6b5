/*
 * Gives a popup a name for PopupSystem lookups and lets it close itself. Close pops whichever
 * popup is on top of PopupSystem's stack, then destroys this object. CloseAfterDelay does the same
 * after a coroutine wait, and CloseAll empties the stack first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Popup : MonoBehaviour
{
	public string m_name;

	[EnumFlags]
	[SerializeField]
	public MenuCategory m_hideMenuCategory = (MenuCategory)~0;

	#region Public Methodss

	public void Close()
    {
		PopupSystem.ClosePopup();

		if (gameObject != null)
		{
	        GameObject.Destroy(gameObject);
		}
    }

    public void CloseAfterDelay(float p_delay)
    {
        StartCoroutine(WaitBeforeClose(p_delay));
    }

    public IEnumerator WaitBeforeClose(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);
        Close();
    }

    public void CloseAll()
    {
        PopupSystem.CloseAllPopups();
        Close();
    }
	#endregion
}
