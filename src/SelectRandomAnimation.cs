/*
 * On state entry, sets an integer animator parameter to a random value from m_IndexMin inclusive
 * up to m_IndexMax exclusive.
 */
using UnityEngine;

public class SelectRandomAnimation : StateMachineBehaviour
{
    public string m_parameterName;
    public int m_IndexMin;
    public int m_IndexMax;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger(m_parameterName, Random.Range(m_IndexMin, m_IndexMax));
    }
}
