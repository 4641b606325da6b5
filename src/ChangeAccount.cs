using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Popup shown when the game service is signed in with another game account: names that account.
/// </summary>
public class ChangeAccount : MonoBehaviour
{
	public Text m_accountName;

	public void SetAccountName(string p_name)
	{
		if (m_accountName != null)
		{
			m_accountName.text = p_name;
		}
	}
}
