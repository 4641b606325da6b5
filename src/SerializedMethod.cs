/*
 * Turns the "Class/Method" text into a public static method found by reflection and calls it with
 * arguments built partly from text. The caller first puts its leading arguments in a list.
 * GetParameters then fills the remaining parameters from m_parameters, converted to each
 * parameter's type. Invoke calls the method, padding any trailing arguments that are still missing
 * with defaults. The method is looked up on the first use of either one and cached in a field that
 * is not serialized, so a deserialized copy looks it up again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A designer-chosen public static method of one of the ActionSystem* classes, with the values of
/// its own parameters written as text. The step passes the leading arguments (sequence, step,
/// effect or target list); the text values fill the parameters after them, in order.
/// Text forms: numbers in invariant culture, enums by name, true/false, assets (UnitData,
/// SequenceData, prefabs...) by resource path, Color "r,g,b[,a]", Vector "x,y[,z]", AnimationCurve
/// "time,value;time,value". A NotificationParameter parameter takes the step's notification.
/// </summary>
[Serializable]
public class SerializedMethod
{
    /// <summary>
    /// "ActionSystemUnit/ApplyDamage", the form SequenceSystemSetting lists.
    /// </summary>
    public string m_method;
    public List<string> m_parameters = new List<string>();

    [NonSerialized]
    private MethodInfo _methodInfo;

    private MethodInfo Method
    {
        get
        {
            if (_methodInfo == null)
            {
                // The last '/' splits the text, and a position of 0 or less rejects text with no
                // '/' or a leading one. For example, "ActionSystemUnit/ApplyDamage" gives 16, so
                // the class is "ActionSystemUnit" and the method is "ApplyDamage".
                int separator = m_method.LastIndexOf('/');
                if (separator <= 0)
                {
                    throw new InvalidOperationException("Action method not written as Class/Method: " + m_method);
                }
                string className = m_method.Substring(0, separator);
                string methodName = m_method.Substring(separator + 1);
                // The class must sit in Assembly-CSharp and be written with its full namespace.
                Type classType = Type.GetType(className + ", Assembly-CSharp");
                if (classType == null)
                {
                    throw new InvalidOperationException("Unknown action class " + className);
                }
                // The method is looked up by name only, so an overloaded name makes GetMethod
                // throw AmbiguousMatchException.
                _methodInfo = classType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
                if (_methodInfo == null)
                {
                    throw new InvalidOperationException("Unknown action method " + m_method);
                }
            }
            return _methodInfo;
        }
    }

    /// <summary>
    /// Appends the arguments for the method's parameters that p_parameters does not hold yet.
    /// </summary>
    public void GetParameters(ref List<object> p_parameters, EVDENIX.Unity.NotificationParameter p_notificationParameter)
    {
        ParameterInfo[] infos = Method.GetParameters();
        int valueIndex = 0;
        // Parameters the caller already supplied are skipped. valueIndex advances only when a text
        // value is used, so a NotificationParameter takes no text value. For example, with (list,
        // source) given, parameters (List, object, float, NotificationParameter, int) and values
        // ["2.5","3"], the result is 2.5, the notification, then 3.
        for (int i = p_parameters.Count; i < infos.Length; i++)
        {
            ParameterInfo info = infos[i];
            if (info.ParameterType == typeof(EVDENIX.Unity.NotificationParameter))
            {
                p_parameters.Add(p_notificationParameter);
            }
            else if (valueIndex < m_parameters.Count)
            {
                p_parameters.Add(Convert(m_parameters[valueIndex], info.ParameterType));
                valueIndex++;
            }
            else
            {
                // When there are fewer text values than parameters left, the rest take their
                // defaults.
                p_parameters.Add(DefaultValue(info));
            }
        }
    }

    /// <summary>
    /// Calls the method; missing trailing arguments take their default values.
    /// </summary>
    public object Invoke(object p_target, object[] p_parameters)
    {
        ParameterInfo[] infos = Method.GetParameters();
        object[] arguments = p_parameters;
        // Only a shorter array is padded; a longer one is passed unchanged.
        if (p_parameters.Length < infos.Length)
        {
            arguments = new object[infos.Length];
            Array.Copy(p_parameters, arguments, p_parameters.Length);
            for (int i = p_parameters.Length; i < infos.Length; i++)
            {
                arguments[i] = DefaultValue(infos[i]);
            }
        }
        return Method.Invoke(p_target, arguments);
    }

    private static object DefaultValue(ParameterInfo p_info)
    {
        // An optional parameter keeps its declared default; otherwise a value type gets its zero
        // value and a reference type gets null.
        if (p_info.HasDefaultValue)
        {
            return p_info.DefaultValue;
        }
        return p_info.ParameterType.IsValueType ? Activator.CreateInstance(p_info.ParameterType) : null;
    }

    private static object Convert(string p_text, Type p_type)
    {
        if (p_type == typeof(string) || p_type == typeof(object))
        {
            return p_text;
        }
        // Empty text gives a zero or null value, except for AnimationCurve, which gets an empty
        // curve.
        if (string.IsNullOrEmpty(p_text))
        {
            if (p_type == typeof(AnimationCurve))
            {
                return new AnimationCurve();
            }
            return p_type.IsValueType ? Activator.CreateInstance(p_type) : null;
        }
        if (p_type.IsEnum)
        {
            return Enum.Parse(p_type, p_text.Trim());
        }
        // bool is tested before IsPrimitive, because bool counts as primitive and ChangeType would
        // parse it differently.
        if (p_type == typeof(bool))
        {
            return bool.Parse(p_text.Trim());
        }
        // The invariant culture keeps "2.5" valid whatever the device's language.
        if (p_type.IsPrimitive)
        {
            return System.Convert.ChangeType(p_text.Trim(), p_type, CultureInfo.InvariantCulture);
        }
        if (p_type == typeof(Color))
        {
            float[] c = Floats(p_text);
            // Three components give an opaque colour.
            return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
        }
        if (p_type == typeof(Vector2))
        {
            float[] v = Floats(p_text);
            return new Vector2(v[0], v[1]);
        }
        if (p_type == typeof(Vector3))
        {
            float[] v = Floats(p_text);
            return new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
        }
        if (p_type == typeof(AnimationCurve))
        {
            AnimationCurve curve = new AnimationCurve();
            // For example, "0,0;1,1" adds keys at times 0 and 1 with values 0 and 1.
            string[] keys = p_text.Split(';');
            for (int i = 0; i < keys.Length; i++)
            {
                float[] key = Floats(keys[i]);
                curve.AddKey(key[0], key[1]);
            }
            return curve;
        }
        if (p_type == typeof(Transform))
        {
            // A Transform has no asset of its own, so the prefab is loaded and its transform is
            // returned, or null when nothing is found at the path.
            GameObject gameObject = Resources.Load<GameObject>(p_text);
            return gameObject != null ? gameObject.transform : null;
        }
        if (typeof(UnityEngine.Object).IsAssignableFrom(p_type))
        {
            return Resources.Load(p_text, p_type);
        }
        throw new NotSupportedException("No text form for parameter type " + p_type.Name);
    }

    private static float[] Floats(string p_text)
    {
        // For example, "1, 0.5,0" gives [1, 0.5, 0]; each part is trimmed, so spaces after commas
        // are allowed.
        string[] parts = p_text.Split(',');
        float[] values = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
        }
        return values;
    }
}
