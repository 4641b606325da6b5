using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// World map panel about an outpost that can't be attacked: its owner and the shield time left,
/// counted down each frame.
/// </summary>
public class OutpostShieldDisplay : MonoBehaviour
{
	public Text m_title;
	public Text m_shieldText;

	private Outpost _outpost;

	public void SetOutpost(Outpost p_outpost)
	{
		_outpost = p_outpost;
		if (m_title != null && _outpost != null)
		{
			m_title.text = _outpost.OwnerName;
		}
		UpdateShield();
	}

	private void Update()
	{
		UpdateShield();
	}

	private void UpdateShield()
	{
		if (m_shieldText != null && _outpost != null)
		{
			double shield = _outpost.Shield;
			m_shieldText.text = shield > 0.0 ? TimerDisplay.StringForTime(shield, true) : string.Empty;
		}
	}
}
