/*
 * One scenario action run through reflection. It names a public static method by class and method
 * name, stores a Parameter entry for each argument of a supported type, and calls that method in
 * Execute. Setting ActionFunction rebuilds those entries through ResetActionFunctionParameters, so
 * the stored values follow the chosen method's signature. GetParameters builds the argument array
 * that Execute passes, with the StepAction itself first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace EVDENIX.Unity
{
    [System.Serializable]
    public class StepAction
	{
        public StepActionTrigger m_trigger;

        //! Class where the action function is located
        public string m_targetedReflectionClass = null;
        //! Function to be executed at action trigger
        [SerializeField]
        private string _actionFunction = null;

        //! Parameters of the method
        [SerializeField]
        private List<Parameter> _actionParameters = new List<Parameter>();

        //! Trigger delay;
        public float m_time = 0f;

        public string m_eventListened = null;

        public StepData m_stepOrigin = null;

        /// <summary>
        /// This flag is not serialized, because it is private and has no SerializeField. It is used
        /// only through Expanded.
        /// </summary>
        private bool _expanded = true;

		public StepAction(StepData p_stepData)
        {
            m_stepOrigin = p_stepData;
        }

        /// <summary>
        /// The array has one slot more than the stored values. Slot 0 holds this StepAction and
        /// each later slot holds the next Parameter's Value in list order, so two stored values
        /// give a three-element array.
        /// </summary>
        public object[] GetParameters()
        {
            object[] l_parameters = new object[(_actionParameters == null ? 0 : _actionParameters.Count) + 1];

            //First parameter is this
            l_parameters[0] = this;
            int l_paramCount = 1;

            foreach (Parameter p in _actionParameters)
            {
                l_parameters[l_paramCount] = p.Value;
                l_paramCount++;
            }

            return l_parameters;
        }

        public void ResetActionFunctionParameters()
        {
            // Type.GetType needs an assembly-qualified name unless the class is in the calling
            // assembly or mscorlib. GetMethod finds only public static methods and throws
            // AmbiguousMatchException when the name has overloads.
            MethodInfo l_methodInfo2 = Type.GetType(m_targetedReflectionClass).GetMethod(ActionFunction, BindingFlags.Static|BindingFlags.Public);
            ParameterInfo[] l_paramInfos = l_methodInfo2.GetParameters();

            int l_paramCount = 0;
            // This first trim cuts the list to the method's total parameter count. The trim after
            // the loop cuts it to the supported parameters only.
            if (_actionParameters.Count > l_paramInfos.Length)
            {
                _actionParameters.RemoveRange(l_paramInfos.Length, _actionParameters.Count - l_paramInfos.Length);
            }
            foreach (ParameterInfo l_parameter in l_paramInfos)
            {
                Type l_paramType = l_parameter.ParameterType;
                // Only these types get a stored entry. Any other parameter, such as a leading
                // StepAction, takes no slot, so entry indexes can differ from parameter positions.
                // For (StepAction a, int b, Vector3 c, string d), the entries end up as int, then
                // string.
                if (l_paramType == typeof(int) ||
                    l_paramType == typeof(float) ||
                    l_paramType == typeof(string) ||
                    typeof(ScriptableObject).IsAssignableFrom(l_paramType) ||
                    l_paramType.IsEnum)
                {
                    if (l_paramCount >= _actionParameters.Count)
                    {
                        _actionParameters.Add(new Parameter(l_paramType.AssemblyQualifiedName));
                    }
                    else
                    {
                        // An existing entry is kept, and only its ValueType is replaced.
                        _actionParameters[l_paramCount].ValueType = l_paramType.AssemblyQualifiedName;
                    }
                    l_paramCount++;
                }
            }
            // Entries beyond the supported parameters are dropped so the stored values match them.
            if (_actionParameters.Count > l_paramCount)
            {
                _actionParameters.RemoveRange(l_paramCount, _actionParameters.Count - l_paramCount);
            }
        }

        //! Property

        public List<Parameter> ActionValues
        {
            get
            {
                return _actionParameters;
            }
            set
            {
                _actionParameters = value;
            }
        }

        public string ActionFunction
        {
            get
            {
                return _actionFunction;
            }
            // Null clears the stored values. Setting the same name again leaves them untouched. A
            // different name rebuilds them from the new method's signature.
            set
            {
                if (value == null)
                {
                    _actionFunction = null;
                    _actionParameters.Clear();
                }
                else if (_actionFunction == null || !_actionFunction.Equals(value))
                {
                    _actionFunction = value;

                    ResetActionFunctionParameters();
                }
            }
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {
                _expanded = value;
            }
        }

        /// <summary>
        /// The method is looked up again on every call. For a static method Invoke ignores the
        /// target, so the StepAction reaches the method only as the first argument. The method must
        /// take it first and then exactly the stored values in order, or Invoke throws.
        /// </summary>
        public void Execute(Notification p_notification = null)
        {
            MethodInfo l_methodInfo = Type.GetType(m_targetedReflectionClass).GetMethod(ActionFunction, BindingFlags.Static | BindingFlags.Public);

            l_methodInfo.Invoke(this, GetParameters());
        }
    }
}
