/*
 * A ScriptableObject asset that describes one sequence: its actions, an m_id that
 * SequenceSystem.GetSequence looks up, a sort path, a comment and an update delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SequenceData : ScriptableObject
{
    public string m_sortPath;
    public string m_comment;
    [HideInInspector]
    public List<ActionData> m_actions = new List<ActionData>();
    public string m_id;
    public float m_onUpdateDelay;
}
