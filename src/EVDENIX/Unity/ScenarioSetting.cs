/*
 * Asset listing, by full class name, the classes that hold step-action methods and notification
 * methods. Each list holds at least one name when the constructor ends.
 */
using System.Collections.Generic;

namespace EVDENIX.Unity
{
    [System.Serializable]
    public class ScenarioSetting : UnityEngine.ScriptableObject
    {
        /// <summary>
        /// A full Namespace with the class.  Example: "EVDENIX.Unity.ComputeStepActions"
        /// </summary>
        [UnityEngine.HideInInspector]
        public List<string> m_computeStepActionClassName;

        /// <summary>
        /// A full Namespace with the class.  Example: "EVDENIX.Unity.ComputeStepActions"
        /// </summary>
        [UnityEngine.HideInInspector]
        public List<string> m_notificationClassName;

        /// <summary>
        /// Each list gets one default name only when it is null or empty. Both lists default to the
        /// same class name.
        /// </summary>
        private ScenarioSetting()
        {
            if(m_computeStepActionClassName == null)
            {
                m_computeStepActionClassName = new List<string>();
            }
            if(m_computeStepActionClassName.Count == 0)
            {
                m_computeStepActionClassName.Add("EVDENIX.Unity.ComputeStepActions");
            }

            if (m_notificationClassName == null)
            {
                m_notificationClassName = new List<string>();
            }
            if (m_notificationClassName.Count == 0)
            {
                m_notificationClassName.Add("EVDENIX.Unity.ComputeStepActions");
            }
        }
    }
}
