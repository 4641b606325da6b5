/*
 * Keeps the battle clock and its display. FixedUpdate adds the fixed time step to the elapsed time
 * while a battle runs and resets it to zero while waiting for the start or the landing. Time left
 * is the map's time minus the elapsed time, never below zero. The same step drives the countdown
 * animation, the end-game audio and the label. Accelerated mode doubles Time.timeScale and is
 * switched off when a battle ends or this component is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimerSystem : MonoBehaviour {
    public Text m_timeLabel;
    public Animator m_animator;

    public GameObject m_replayMode;
    public GameObject m_accelerateMode;
    public GameObject m_normalMode;

    int _triggerAnimationTime = 6;

    float _minTime = -1; // time that can't be skipped with accelerator
    float _currentTime;
    /// <summary>
    /// Starts at the largest float, so the first label refresh always passes the test in
    /// UpdateTimeLabel.
    /// </summary>
    float _previousTimeLeft = float.MaxValue;

    bool _endGameSound;
    bool _accelerated;

    static TimerSystem _instance = null;
    public static bool Accelerated {
        get {
            if(_instance != null) {
                return _instance._accelerated;
            }
            return false;
        }
    }

    public static float TimeLeft {
        get {return Mathf.Max(0f, Session.MapCurrent.m_time - TimeCurrent); }
    }

    public static float TimeCurrent {
        get {
            if(object.ReferenceEquals(null, _instance)) {
                return 0f;
            }
            else {
                return _instance._currentTime;
            }
        }
    }

    public static int TimeCurrentPercent {
        get {
            int timeCurrentPercent = 0;
            if(_instance != null) {
                // For example, 45 s elapsed on a 180 s map gives 25.
                timeCurrentPercent = (int)(100 * _instance._currentTime / Session.MapCurrent.m_time);
            }
            return timeCurrentPercent;
        }
    }

    public static void SetMinTime(float p_time) {
        // This needs the instance set by Awake.
        _instance._minTime = p_time;
    }

    void Awake() {
        // Each new instance replaces the previous one as the static instance.
        _instance = this;

        NotificationSystem.Subscribe(this);

        if(m_replayMode != null) {
            m_replayMode.SetActive(Session.State == UserState.WatchingReplay);
        }
    }

    void OnDestroy() {
        DoubleTimeScale(false);
        _instance = null;
    }

    public void AccelerateMode(bool p_enabled) {
        DoubleTimeScale(p_enabled);
    }

    void DoubleTimeScale(bool p_enable) {
        if(_accelerated != p_enable) {
            _accelerated = p_enable;

            if(m_accelerateMode != null){
                // The two objects are always shown in opposite states: the accelerate object at
                // normal speed, and the normal object while accelerated.
                m_accelerateMode.SetActive(!_accelerated);
            }

            if(m_normalMode != null) {
                m_normalMode.SetActive(_accelerated);
            }

            if(_accelerated) {
                Time.timeScale = 2f;
            }
            else {
                Time.timeScale = 1f;
            }

            //Physic is calculated 25 time per second, meaning 0.04 time per physic calculation
            Time.fixedDeltaTime = 0.04f * Time.timeScale;
        }
    }

    void EnableAccelerateMode(bool p_enabled) {
        if(m_accelerateMode != null) {
            m_accelerateMode.SetActive(p_enabled);
        }

        if(m_normalMode != null) {
            // Both objects take the same state, so passing false hides both.
            m_normalMode.SetActive(p_enabled);
        }
    }

    void FixedUpdate() {      
        UpdateTime();
    }

    public void HandleEvent (BattleStartEvent p_event) {
        _endGameSound = false;
    }

    public void HandleEvent (BattleEndEvent p_event) {
        DoubleTimeScale(false);
        EnableAccelerateMode(false);
    }

    void UpdateTime () {
        if(BattleSystem.Status == BattleStatus.InBattle) {
            // The integer comparison detects a step that crosses a whole second, so the animation
            // fires once per second while between 1 and 6 seconds remain. For example, 174.98 +
            // 0.04 gives 174 and then 175, which triggers it.
            if(m_animator != null && (int)TimeLeft > 0 && TimeLeft < _triggerAnimationTime && (int)_currentTime != (int)(_currentTime + Time.fixedDeltaTime)) {
                m_animator.SetTrigger("TriggerScaleUp");
            }

            _currentTime += Time.fixedDeltaTime;
            // Holds the clock at _minTime seconds left. For example, with map time 180 and
            // _minTime 30, a step reaching 150.04 s leaves 29.96 s, so the time is set back to
            // 150. With the default of -1 this never applies, because time left is never negative.
            if(TimeLeft < _minTime) {
                _currentTime = Session.MapCurrent.m_time - _minTime;
            }
            UpdateAudio();
        }
        else if(BattleSystem.Status == BattleStatus.WaitingBattleStart || BattleSystem.Status == BattleStatus.WaitingLanding) {
            _currentTime = 0f;
        }

        UpdateTimeLabel();
    }

    void UpdateAudio() {
        // The count sound posts once per battle, because _endGameSound is cleared on each battle
        // start.
        if(TimeLeft <= 45.3 && !_endGameSound) {
            _endGameSound = true;

            AudioGlobalEmitter.PostEvent("Action_Count");
        }

        // Progress toward the last 45 s, clamped to 0–100: on a 180 s map, 67.5 s elapsed gives
        // 50.
        int percent = (int)(100 * _currentTime / (Session.MapCurrent.m_time - 45));
        AudioGlobalEmitter.SetRTPCValue("BattleTime", Mathf.Clamp(percent, 0, 100));
    }

    void UpdateTimeLabel() {
        // The label is rewritten unless time left has risen by a second or more since the last
        // write.
        if(m_timeLabel != null && TimeLeft - _previousTimeLeft < 1f) {
            m_timeLabel.text = FormatTime(TimeLeft, true);
            _previousTimeLeft = TimeLeft;
        }
    }

    public static string FormatTime(float p_time, bool p_chrono) {
        // Integer division and remainder on the truncated time: 125.7 gives 2 and 5, which reads
        // "2:05" in chrono form and "2m05s" otherwise. Below a minute, the short form shows only
        // seconds, as "45s" or "7s".
        int minutes = (int)p_time / 60;
        int second = (int)p_time % 60;

        if(p_chrono == true) {
            return string.Format("{0:0}:{1:00}", minutes, second);
        }
        else {
            if(minutes > 0) {
                return string.Format("{0}m{1:00}s", minutes, second);
            }
            else {
                if(second > 9) {
                    return string.Format("{0:00}s", second);
                }
                else {
                    return string.Format("{0:0}s", second);
                }
            }
        }
    }
}
