/*
 * Moves an Animator float parameter linearly from its value at Init to a target value over a set
 * time, then writes the exact target and removes itself. Init must be called after the component
 * is added; Update does nothing until an Animator and a parameter name are set.
 */
using UnityEngine;

public class AnimateFloatMecanim : MonoBehaviour
{
    public string m_floatName;
    private Animator _animator;
    private float _time;
    private float _value;
    private float _currentTime;
    private float _originValue;

    public void Init(Animator p_animator, string p_floatName, float p_floatValue, float p_time)
    {
        m_floatName = p_floatName;
        _animator = p_animator;
        _value = p_floatValue;
        _time = p_time;
        _currentTime = 0.0f;

        if (_animator != null)
        {
            _originValue = _animator.GetFloat(p_floatName);
        }
    }

    void Update()
    {
        if (_animator != null && !string.IsNullOrEmpty(m_floatName))
        {
            _currentTime += Time.deltaTime;
            // A time of zero or less finishes on the first frame. Lerp clamps its factor, so with
            // an origin of 0, a target of 1 and a time of 2s, 0.5s in gives 0.25.
            if (_currentTime >= _time)
            {
                _animator.SetFloat(m_floatName, _value);
                Destroy(this);
            }
            else
            {
                _animator.SetFloat(m_floatName, Mathf.Lerp(_originValue, _value, _currentTime / _time));
            }
        }
    }
}
