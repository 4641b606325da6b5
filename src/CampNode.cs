/*
 * Holds the level at which a camp node appears and the last level it applies to, which defaults to
 * -1.
 */
using UnityEngine;

public class CampNode : MonoBehaviour
{
    public int              m_levelAppear;
    public int              m_levelLast = -1;
}
