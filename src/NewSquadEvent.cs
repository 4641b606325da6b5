/*
 * A notification that carries the squad NewSquad has just added to the army.
 */
using UnityEngine;
using DG.Tweening;

public class NewSquadEvent
{
    public Squad m_squad;
    public NewSquadEvent(Squad p_squad)
    {
        m_squad = p_squad;
    }
}
