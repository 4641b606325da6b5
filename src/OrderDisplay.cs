/*
 * Shows an order timer measured against the map duration, plus an icon for the selected squad
 * bonus.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrderDisplay : MonoBehaviour {

    // Variables
    public Text m_timerValue;
    public Text m_timerTotal;
    public Image m_pieTime;
    private Timer _timer;
    public Image m_icon;
    public Sprite m_defaultIcon;

    private void Start() {
        // If a bonus is selected but has no icon, the sprite already on m_icon is kept.
        if (SquadBonus.Selected != null) {
            Sprite sprite = SquadBonus.Selected.GetBonusIcon();
            if (sprite != null) {
                m_icon.sprite = sprite;
            }
        } else {
            m_icon.sprite = m_defaultIcon;
        }
    }

    public void SetTimer(Timer p_timer) {
        _timer = p_timer;
        UpdateTimer();
    }

    public void UpdateTimer() {
        if (_timer != null) {
            if (m_pieTime != null) {
                // Example: map time 120 and trigger time 30 give a pie fill of 0.25, value text
                // for 30 and total text for the remaining 90.
                m_pieTime.fillAmount = (float)_timer.m_triggerTime / (float)Session.MapCurrent.m_time;
            }
            if (m_timerValue != null) {
                m_timerValue.text = TimerSystem.FormatTime(_timer.m_triggerTime, true);
            }
            if (m_timerTotal != null) {
                m_timerTotal.text = TimerSystem.FormatTime(Session.MapCurrent.m_time - _timer.m_triggerTime, true);
            }
        }
    }
}
