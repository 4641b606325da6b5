using UnityEngine;

/// <summary>
/// Provides a set of methods to edit variables in the action system context
/// The methods in this class can be called by actions
/// </summary>
public static class ActionSystemContextVariable {

    /// <summary>
    /// Sets a number variable
    /// </summary>
    /// <param name="p_action">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_name">Name of the variable</param>
    /// <param name="p_value">Value of the variable</param>
    /// <param name="p_operation">Operator operation between value and old value of the variable</param>
    /// <param name="p_permanentContext">Specify if the variable must be added into the action context or the permanent context of the action</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SetNumberVariable(Sequence p_action, CustomStep p_step, string p_name, int p_value, NumberOperation p_operation, bool p_permanentContext, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // The permanent context replaces the action context entirely. The value is never read from
        // one and written to the other.
        var context = p_action.m_context;
        if (p_permanentContext == true) {
            context = p_action.m_contextPermanent;
        }
        SetNumber(context, p_name, p_value, p_operation);
    }
    public static void SetAgentNumberVariable(Sequence p_action, CustomStep p_step, string p_name, int p_value, NumberOperation p_operation, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // This writes to the owner agent's context, shared by every action of that agent, not to
        // the action's own memory.
        var context = p_action.Agent.m_context;
        SetNumber(context, p_name, p_value, p_operation);
    }

    /// <summary>
    /// Missing key reads as 0. A stored value that is not a boxed int (a float, say) makes the
    /// (int) cast throw InvalidCastException.
    /// </summary>
    private static void SetNumber(System.Collections.Generic.Dictionary<string, object> context, string p_name, int p_value, NumberOperation p_operation) {
        object valueObject = null;
        context.TryGetValue(p_name, out valueObject);
        int value = 0;
        if (valueObject != null) {
            value = (int)valueObject;
        }

        // With an old value of 3 and p_value 4: New gives 4, Add gives 7 and Multiply gives 12.
        // Add is unchecked int math, so it wraps on overflow.
        int newValue = p_value;
        if (p_operation == NumberOperation.Add) {
            newValue = value + p_value;
        } else if (p_operation == NumberOperation.Multiply) {
            newValue = value * p_value;
        }

        // A missing key is only created by New or Add (Add on a missing key 5 stores 5). Multiply
        // on a missing key stores nothing, where SetFloatVariable would store 0.
        if (context.ContainsKey(p_name) == false) {
            if (p_operation == NumberOperation.New || p_operation == NumberOperation.Add) {
                context.Add(p_name, newValue);
            }
        } else {
            context[p_name] = newValue;
        }
    }

    /// <summary>
    /// Sets a float variable
    /// </summary>
    /// <param name="p_action">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_name">Name of the variable</param>
    /// <param name="p_value">Value of the variable</param>
    /// <param name="p_operation">Operator operation between value and old value of the variable</param>
    /// <param name="p_permanentContext">Specify if the variable must be added into the action context or the permanent context of the action</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SetFloatVariable(Sequence p_action, CustomStep p_step, string p_name, float p_value, NumberOperation p_operation, bool p_permanentContext, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        object valueObject = null;

        var context = p_action.m_context;
        if (p_permanentContext == true) {
            context = p_action.m_contextPermanent;
        }
        // A missing key reads as 0. A stored boxed int or double makes the (float) cast throw,
        // because unboxing needs the exact type.
        context.TryGetValue(p_name, out valueObject);
        float value = 0f;
        if (valueObject != null) {
            value = (float)valueObject;
        }
        float newValue = p_value;
        if (p_operation == NumberOperation.Add) {
            newValue = value + p_value;
        } else if (p_operation == NumberOperation.Multiply) {
            newValue = value * p_value;
        }
        // Unlike SetNumber, this always writes. Multiply on a missing key stores 0 (0 * p_value).
        context[p_name] = newValue;
    }

    /// <summary>
    /// Sets a boolean variable
    /// </summary>
    /// <param name="p_action">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_name">Name of the variable</param>
    /// <param name="p_operation">Operation to do with bool variable ( not or inverse value )</param>
    /// <param name="p_permanentContext">Specify if the variable must be added into the action context or the permanent context of the action</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SetBoolVariable(Sequence p_action, CustomStep p_step, string p_name, BoolOperation p_operation, bool p_permanentContext, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        if (p_operation == BoolOperation.Yes) {
            if (p_permanentContext == true) {
                p_action.m_contextPermanent[p_name] = true;
            } else {
                p_action.m_context[p_name] = true;
            }

        } else if (p_operation == BoolOperation.No) {
            if (p_permanentContext == true) {
                p_action.m_contextPermanent[p_name] = false;
            } else {
                p_action.m_context[p_name] = false;
            }
        } else if (p_operation == BoolOperation.Inverse) {
            // Inverse only flips a value that is already a bool. A missing key or a value of
            // another type is left unchanged, with nothing created.
            object valueObject = null;
            if (p_permanentContext == true) {
                p_action.m_contextPermanent.TryGetValue(p_name, out valueObject);
            } else {
                p_action.m_context.TryGetValue(p_name, out valueObject);
            }
            if (valueObject != null && valueObject.GetType() == typeof(bool)) {
                if (p_permanentContext == true) {
                    p_action.m_contextPermanent[p_name] = !(bool)valueObject;
                } else {
                    p_action.m_context[p_name] = !(bool)valueObject;
                }
            }
        }
    }
    /// <summary>
    /// Sets a percent variable
    /// </summary>
    /// <param name="p_action">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_name">Name of the variable</param>
    /// <param name="p_value">Value of the variable</param>
    /// <param name="p_valueKey">Key of the value in context</param>
    /// <param name="p_maxValue">Max value of the variable</param>
    /// <param name="p_maxValueKey">KEy of the max value int context</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SetPercentVariable(Sequence p_action, CustomStep p_step, string p_name, float p_value, string p_valueKey, float p_maxValue, string p_maxValueKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        float value = p_value;
        // Both keys are read only from the action context, never from the permanent one. A key
        // that is set but missing from the context falls back to the given number.
        if (string.IsNullOrEmpty(p_valueKey) == false && p_action.m_context.ContainsKey(p_valueKey)) {
            // The stored value must be a boxed float, or the cast throws.
            value = (float)p_action.m_context[p_valueKey];
        }

        float maxValue = p_maxValue;
        if (string.IsNullOrEmpty(p_maxValueKey) == false && p_action.m_context.ContainsKey(p_maxValueKey)) {
            maxValue = (float)p_action.m_context[p_maxValueKey];
        }

        // For example, 30 / 120 stores 0.25. This is float division, so a max of 0 stores Infinity
        // or NaN rather than throwing. The result is not clamped, so values above the max give
        // more than 1.
        p_action.m_context[p_name] = value/maxValue;
    }

    /// <summary>
    /// Adds a value to a list of object in action context
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_list">Key of the list to edit</param>
    /// <param name="p_objectKey">Key of the object to add in th list</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void AddToList(Sequence p_sequence, CustomStep p_step, string p_list, string p_objectKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // The value already stored under p_list must be a List<object> (or a type that
        // List<object> derives from); otherwise an error is logged and the list is left untouched.
        if (p_sequence.m_context.ContainsKey(p_list) && p_sequence.m_context[p_list].GetType().IsAssignableFrom(typeof(System.Collections.Generic.List<object>)) == false) {
            Debug.LogError("[ActionSystemContextVariable AddToList] Sequence context already contains an object for key "+ p_list+" which is incompatible with List<object>");
        } else if (p_sequence.m_context.ContainsKey(p_objectKey)) {
            if (p_sequence.m_context.ContainsKey(p_list) == false) {
                p_sequence.m_context[p_list] = new System.Collections.Generic.List<object>();
            }
            ((System.Collections.Generic.List<object>)p_sequence.m_context[p_list]).Add(p_sequence.m_context[p_objectKey]);
        }
    }

    /// <summary>
    /// Copy a value of context into another key
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_sharedContext">Name of the shared context to find origin key. ( if empty, the origine key used the action context )</param>
    /// <param name="p_originkey">Key of the value to copy in action context</param>
    /// <param name="p_targetKey">Key where th object must be copied</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void CopyValue(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_originkey, string p_targetKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        System.Collections.Generic.Dictionary<string, object> context = p_sequence.m_context;

        // Both the origin and the target key are in this same context. A shared context cannot be
        // copied into the action context, or the reverse.
        if (string.IsNullOrEmpty(p_sharedContext) == false) {
            context = SharedContext.GetContext(p_sharedContext);
        }
        // A missing origin key leaves the target unchanged and not cleared. Reference values are
        // shared, not duplicated.
        if (context.ContainsKey(p_originkey)) {
            context[p_targetKey] = context[p_originkey];
        }
    }

    /// <summary>
    /// Remove an entry in action context
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_sharedContext">Name of the shared context to find origin key. ( if empty, the origine key used the action context )</param>
    /// <param name="p_key">Key of the value to remove</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void RemoveKeyFromContext(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_key, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        System.Collections.Generic.Dictionary<string, object> context = p_sequence.m_context;

        // An empty name selects the action context.
        if (string.IsNullOrEmpty(p_sharedContext) == false) {
            context = SharedContext.GetContext(p_sharedContext);
        }

        // Removing a missing key does nothing. A null key makes the dictionary throw.
        context.Remove(p_key);
    }

    /// <summary>
    /// Remove an entry in shared context with context entry value
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_sharedContext">Name of the shared context to find origin key. ( if empty, the origine key used the action context )</param>
    /// <param name="p_keyLocalContext">Key in current context to find value to remove in shared context</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void RemoveInSharedContextKeyFromContextValue(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_keyLocalContext, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // An empty shared context name makes this a no-op, with no fallback to the action context.
        if (string.IsNullOrEmpty(p_sharedContext) == false) {
            if (p_sequence.m_context.ContainsKey(p_keyLocalContext)) {
                var localContextObject = p_sequence.m_context[p_keyLocalContext];
                var context = SharedContext.GetContext(p_sharedContext);
                // The shared key is the ToString() of the local value, so it has to match the form
                // written by SaveInSharedContextFromContextValue.
                if (context != null && localContextObject != null && context.ContainsKey(localContextObject.ToString())) {
                    context.Remove(localContextObject.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Add an entry in shared context with context entry value
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_sharedContext">Name of the shared context to find origin key. ( if empty, the origine key used the action context )</param>
    /// <param name="p_keyLocalContext">Key in current context to find value to add into shared context</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SaveInSharedContextFromContextValue(Sequence p_sequence, CustomStep p_step, string p_sharedContext, string p_keyLocalContext, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // An empty shared context name makes this a no-op, with no fallback to the action context.
        if (string.IsNullOrEmpty(p_sharedContext) == false) {
            if (p_sequence.m_context.ContainsKey(p_keyLocalContext)) {
                var localContextObject = p_sequence.m_context[p_keyLocalContext];
                var context = SharedContext.GetContext(p_sharedContext);
                if (context != null && localContextObject != null) {
                    // The text form is stored as both key and value. Saving the same value twice
                    // just overwrites the entry, so it stays single.
                    context[localContextObject.ToString()] = localContextObject.ToString();
                }
            }
        }
    }

    /// <summary>
    /// Adds an object into action context
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_saveKey">Key under which the object must be saved</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SaveObjectInContext(Sequence p_sequence, CustomStep p_step, ScriptableObject p_object, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // Overwrites any earlier value under p_saveKey, whatever its type.
        p_sequence.m_context[p_saveKey] = p_object;
    }

    /// <summary>
    /// Adds an string into action context
    /// </summary>
    /// <param name="p_sequence">Action which contains the context to edit</param>
    /// <param name="p_step">Step of the action</param>
    /// <param name="p_saveKey">Key under which the string must be saved</param>
    /// <param name="p_notificationParameter">Informations about notification which start the action</param>
    public static void SaveStringInContext(Sequence p_sequence, CustomStep p_step, string p_string, string p_saveKey, EVDENIX.Unity.NotificationParameter p_notificationParameter = null) {
        // Overwrites any earlier value under p_saveKey, whatever its type.
        p_sequence.m_context[p_saveKey] = p_string;
    }

}
