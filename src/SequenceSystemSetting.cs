using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

#pragma warning disable 0108

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class SequenceSystemSetting : ScriptableObject
{
    [HideInInspector]
    public List<string> m_classListCondition;
    [HideInInspector]
    public List<string> m_methodListCondition;
    [HideInInspector]

    public List<string> m_classListEffect;
    [HideInInspector]
    public List<string> m_methodListEffect;
    [HideInInspector]

    public List<string> m_classListTarget;
    [HideInInspector]
    public List<string> m_methodListTarget;

    [HideInInspector]
    public List<string> m_classListGeneric;
    [HideInInspector]
    public List<string> m_methodListGeneric;

    [HideInInspector]
    private Dictionary<string, Type> _methodToClass;

    public Dictionary<string, Type> EffectMethodToClass
    {
        get
        {
            if (_methodToClass == null)
            {
                Init();
            }
            return _methodToClass;
        }
    }
    public List<string> GetMethodList(ActionMethodType p_methodType)
    {
        if (p_methodType == ActionMethodType.ConditionMethod)
        {
            if (this.m_methodListCondition == null || this.m_methodListCondition.Count == 0)
            {
                Init();
            }
            return this.m_methodListCondition;
        }
        else if (p_methodType == ActionMethodType.EffectMethod)
        {
            if (this.m_methodListEffect == null || this.m_methodListEffect.Count == 0)
            {
                Init();
            }
            return this.m_methodListEffect;
        }
        else if (p_methodType == ActionMethodType.TargetMethod)
        {
            if (this.m_methodListTarget == null || this.m_methodListTarget.Count == 0)
            {
                Init();
            }
            return this.m_methodListTarget;
        }
        else
        {
            if (this.m_methodListGeneric == null || this.m_methodListGeneric.Count == 0)
            {
                Init();
            }
            return this.m_methodListGeneric;
        }
    }
    public void Init()
    {
        _methodToClass = new Dictionary<string, Type>();
        InitClassList(ref m_classListCondition, ref m_methodListCondition);

        InitClassList(ref m_classListEffect, ref m_methodListEffect);

        InitClassList(ref m_classListTarget, ref m_methodListTarget);

        InitClassList(ref m_classListGeneric, ref m_methodListGeneric);

    }
    public void InitClassList(ref List<string> p_classList, ref List<string> p_methodList)
    {

        if (p_classList == null)
        {
            p_classList = new List<string>();
        }
        if (p_methodList == null)
        {
            p_methodList = new List<string>();
        }
        if (p_classList != null && p_methodList != null)
        {
            p_methodList.Clear();
            for (int i = 0; i < p_classList.Count; i++)
            {
                string name = p_classList[i];
                Type classType = Type.GetType(name + ", Assembly-CSharp");
                if (classType != null)
                {
                    MethodInfo[] infos = classType.GetMethods(BindingFlags.Static | BindingFlags.Public);
                    for (int j = 0; j < infos.Length; j++)
                    {
                        MethodInfo info = infos[j];
                        if (!_methodToClass.ContainsKey(info.Name))
                        {
                            _methodToClass.Add(info.Name, classType);
                            p_methodList.Add(name + "/" + info.Name);
                        }
                        else
                        {
                            Debug.LogError("Double definition of " + info.Name);
                        }
                    }
                }
            }
        }
    }
}
