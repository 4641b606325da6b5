/*
 * One scenario step. It has an id, tags, a group number that the Inspector limits to 1–50, a
 * notification flag and its ordered StepAction list.
 */
using System.Collections.Generic;

namespace EVDENIX.Unity
{
    [System.Serializable]
    public class StepData : UnityEngine.ScriptableObject
    {
        public string m_id = null;

        public List<string> m_tags;

        [UnityEngine.HideInInspector]
        public List<StepAction> m_stepActions = new List<StepAction>();

        [UnityEngine.Range(1f, 50f)]
        public int m_group = 1;

        public bool m_postNotifications = false;

        public StepData()
        {
        }
    }
}
