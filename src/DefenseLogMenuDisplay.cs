/*
 * Switches the log menu icon: the global sprite while editing the active side or on the world map,
 * otherwise the filtered sprite, refreshed at start and on WorldmapDisplayEvent.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenseLogMenuDisplay : MonoBehaviour {
	public Image	m_icon;
	public Sprite	m_global;
	public Sprite	m_filtered;

	private void Start() {
		UpdateDisplay();
	}

	public void HandleEvent(WorldmapDisplayEvent p_event) {
		UpdateDisplay();
	}

	private void UpdateDisplay() {
		if (Session.State == UserState.EditingActive || OpenWorldmap.WorldmapDisplayed) {
			m_icon.sprite = m_global;
		} else {
			m_icon.sprite = m_filtered;
		}
	}
}
