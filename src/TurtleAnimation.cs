/*
 * Moves the turtle model, the first child of this object, between preset positions and drives its
 * water effects. Land picks a sound, effect flags, a duration, a target and an easing for the
 * landing type, then Landing starts an iTween move that calls WrapUpLanding on this object when it
 * ends. While _updateFoam is set, Update keeps the foam at a fixed height and scales it from the
 * turtle's height through a curve. WrapUpLanding stops that, shows the ripples and hides the
 * splash effect five seconds later.
 */
using System.Collections;
using UnityEngine;
using EVDENIX;

public class TurtleAnimation : MonoBehaviour {
    private int currentID;
    public LandingType m_landingType;
    public Transform m_startingPos;
    public Transform m_scoutingPos;
    public Transform m_landingPos;
    public Transform m_cruisingPos;
    public GameObject m_waterEffect;
    public GameObject m_waterEffectLoop;
    public GameObject m_waterRipples;
    public Transform m_foam;
    public AnimationCurve m_foamCurve;

    Transform _turtleTr;
    GameObject _turtleGO;
    bool _updateFoam;
    Vector3 _destination;  

    public Animator m_animator;
    
    private static int id = 0;

    void Awake () {
        // Each instance takes the next number from a static counter shared by all instances,
        // starting at 0.
        currentID = id++;
		// Awake needs a child at index 0 and m_startingPos, and places the turtle at the starting
		// position.
		_turtleTr = transform.GetChild(0).transform;
		_turtleGO = _turtleTr.gameObject;
        _turtleTr.position = m_startingPos.position;

        _updateFoam = true;
    }

    void Update() {
        if(_updateFoam) {
            m_foam.position = new Vector3(m_foam.position.x, -0.7f, m_foam.position.z);
            // The curve maps the turtle's world height to a scale, and the vertical axis gets 10%
            // more than the others.
            float foamPercentage = m_foamCurve.Evaluate(_turtleTr.position.y);
            m_foam.localScale = new Vector3(foamPercentage, foamPercentage * 1.1f, foamPercentage);
        }
    }

    public void SetApproachingMode(bool p_enable) {
        if(p_enable) {
            _turtleTr.position = m_startingPos.position;
        }
        else {
            _turtleTr.position = m_cruisingPos.position;
        }

        // The looping water effect is shown only when not approaching, that is, at the cruising
        // position.
        m_waterEffectLoop.SetActive(!p_enable);
    }

    public void Land(LandingType p_landingType) {
        // Without a turtle transform the call does nothing, and a landing type not listed below
        // also does nothing.
        if(_turtleTr == null)
            return;

        switch(p_landingType) {
            case LandingType.DirectLanding :
                AudioGlobalEmitter.PostEvent("Action_TurtleComing", _turtleTr.gameObject);
                Landing(true, true, false, 1.66f, m_landingPos.position, iTween.EaseType.easeOutExpo);
                break;
            case LandingType.NormalLanding :
                AudioGlobalEmitter.PostEvent("Action_TurtleLanding", _turtleTr.gameObject);
                Landing(true, false, false, 0.65f, m_landingPos.position, iTween.EaseType.easeInOutQuad);
                break;
            case LandingType.Scouting :
                AudioGlobalEmitter.PostEvent("Action_TurtleComing", _turtleTr.gameObject);
                Landing(true, true, false, 1.66f, m_scoutingPos.position, iTween.EaseType.easeInOutCubic);
                break;
            case LandingType.Retreating :
                AudioGlobalEmitter.PostEvent("Action_TurtleComing", _turtleTr.gameObject);
                // Retreating shows neither ripples nor splash, and no case turns on the looping
                // effect.
                Landing(false, false, false, 2f, m_scoutingPos.position, iTween.EaseType.easeInOutQuad);
                break;
            case LandingType.TutoScouting :
                AudioGlobalEmitter.PostEvent("Action_TurtleLanding", _turtleTr.gameObject);
                Landing(true, true, false, 1.43f, m_scoutingPos.position, iTween.EaseType.easeOutCubic);
                break;
        }
    }

    void Landing (bool p_ripple, bool p_waterFx, bool p_waterFxLoop, float p_duration, Vector3 p_destination, iTween.EaseType p_easeType) {
        _updateFoam = true;
        m_waterRipples.SetActive(p_ripple);
        m_waterEffect.SetActive(p_waterFx);
        m_waterEffectLoop.SetActive(p_waterFxLoop);

        // iTween calls the method named by "oncomplete" on "oncompletetarget", so WrapUpLanding
        // runs on this object when the move ends.
        iTween.MoveTo(_turtleGO, iTween.Hash(
                "position", p_destination,
                "time", p_duration,
                "easetype", p_easeType,
                "oncompletetarget", gameObject,
                "oncomplete", "WrapUpLanding"
        ));
    }

    void WrapUpLanding() {
        if(m_animator != null && m_animator.enabled) {
            // Once a landing ends, the animator is switched off and stops animating from then on.
            m_animator.enabled = false;
        }

        m_waterRipples.SetActive(true);
        // The splash effect is hidden five seconds after arrival, while the ripples stay on.
        StartCoroutine(EnableAfterDelay(m_waterEffect, false, 5f));
        _updateFoam = false;
    }

    void OnDestroy () {
        StopAllCoroutines();
    }

    IEnumerator EnableAfterDelay(GameObject p_gameobject, bool p_enable, float p_delay) {
        yield return new WaitForSeconds(p_delay);
        p_gameobject.SetActive(p_enable);
    }


}
