/*
 * Drives a progress bar and a remaining-time label that Create instantiates from the "CampTimeBar"
 * resource under a building. UpdateTimer takes remaining and total time and turns them into a
 * completed fraction. It throttles slider and text writes using the last values shown, and it
 * resets that throttle when progress goes backwards, which means a new timer started.
 * StringForTime formats seconds into localized day, hour, minute and second parts.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;
using EVDENIX.Unity;

public class TimerDisplay : MonoBehaviour 
{
	public GameObject m_timerPrefab;
	public GameObject m_timerRoot;
	public Slider m_timerSlider;

	public Text m_timerText;
    
    public Image m_icon;
    public Image m_iconDetail;
    public Image m_iconBackground;

    public Sprite m_defaultSprite;
    private double _lastPercent = 0;
    /// <summary>
    /// MaxValue guarantees that the first UpdateTimer call writes the text.
    /// </summary>
    private double _lastTime = double.MaxValue;

	public static TimerDisplay Create(Transform p_parent, Sprite p_icon = null, bool p_showBanner = false)
	{
		GameObject timerPrefab = Instantiate<GameObject>(Resources.Load<GameObject>("CampTimeBar"));
		TimerDisplay display = timerPrefab.GetComponentInChildren<TimerDisplay>();
		
		timerPrefab.transform.SetParent(p_parent, true);
		timerPrefab.transform.localPosition = new Vector3(0, 4, 0);
        if (p_icon != null)
        {
            display.SetIcon(p_icon);
            // Clearing the default sprite stops Start from replacing the icon that was passed in.
            display.m_defaultSprite = null;
        }

        display.ShowBackgroundIcon(p_showBanner);

        return display;
	}
	
	public static string StringForTime(double p_time, bool p_compactFormat = false)
	{
        string s = string.Empty;
		// For 93784 seconds, this gives 1 day, 2 h, 3 min and 4 s. Compact format drops minutes
		// and seconds when days are present, and drops seconds when hours are present, so the
		// compact result shows only day and hour. Zero gives "0" with the seconds suffix.
		int day = ((int)p_time) / (24*3600);
		int hour = ((int)(p_time%(24*3600))) / 3600;
		int minute = ((int)(p_time%3600)) / 60;
		int second = ((int)(p_time%60));
		
        if(day > 0)
		{
			s += day + LanguageManager.GetStringForKey("common.day.short")+" ";
		}
		if(hour > 0 )
		{
            s += hour + LanguageManager.GetStringForKey("common.hour.short") + " ";
		}
		if(minute > 0)
		{
            if(!p_compactFormat || day <= 0)
            {
                s += minute + LanguageManager.GetStringForKey("common.minute.short") + " ";
            }
		}
		if(second > 0 || (day <= 0 && hour <= 0 && minute <= 0) )
		{
            if(!p_compactFormat || (day <= 0 && hour <= 0))
            {
                s += second + LanguageManager.GetStringForKey("common.second.short");
            }
		}

        s = s.TrimEnd(' ');

		return s;
	}

    public void Start()
    {
        if (m_defaultSprite != null)
        {
            SetIcon(m_defaultSprite);
        }
    }
	
    public void SetIcon(Sprite p_sprite)
    {
        if(m_icon != null && p_sprite != null)
        {
            m_icon.sprite = p_sprite;
        }
    }

    public void ShowBackgroundIcon(bool p_display)
    {
        if(m_iconBackground != null)
        {
            m_iconBackground.enabled = p_display;
        }
    }
	
	public void UpdateTimer(double p_current, double p_total)
	{
        // p_current is the remaining time, so 30 left of 120 gives 0.75. A value of 0 or less,
        // when nothing has elapsed, hides the bar.
        double percent = 1.0 - p_current / p_total;
		if(percent > 0)
		{
			if(m_timerRoot.activeSelf == false)
			{
				m_timerRoot.SetActive(true);
			}

            // A lower percentage than last time means a new timer. The reset forces both the
            // slider and the text to refresh at once, since p_current + 2 exceeds p_current by
            // more than 1.
            if(percent < _lastPercent)
            {
                _lastPercent = 0;
                _lastTime = p_current + 2.0;
            }

            // The slider moves only after progress has advanced more than 0.5 percent since the
            // last write.
            if (percent - _lastPercent > 0.005 || _lastPercent == 0)
            {
                m_timerSlider.value = (float)percent;
                _lastPercent = percent;
            }

            // The text is rewritten only once remaining time has dropped by more than a second
            // since the last write.
            if (_lastTime - p_current > 1.0)
            {
                m_timerText.text = StringForTime(p_current, true);
                _lastTime = p_current;
            }
		}
		else
		{
            if(m_timerRoot.activeSelf)
			{
				m_timerRoot.SetActive(false);
			}
		}
	}
}
