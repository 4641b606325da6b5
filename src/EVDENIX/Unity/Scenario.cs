/*
 * Asset holding the scenario's list of root StepData steps.
 */
using System.Collections.Generic;
namespace EVDENIX.Unity
{
    [System.Serializable]
    public class Scenario : UnityEngine.ScriptableObject
    {
        public List<StepData> m_rootSteps = null;
    }
}
