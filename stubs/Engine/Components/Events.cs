// Stand-in for the Unity engine: UnityEvent and UnityAction (UnityEngine.Events), with runtime listeners and
// persistent calls (target + method name, as wired in the inspector) invoked through reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    // One inspector-wired call: m_Target.m_MethodName(argument). EventDefined passes the event's own argument
    // when the method takes one; otherwise the static argument matching the parameter type is passed.
    [Serializable]
    public class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public PersistentListenerMode m_Mode;
        public Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        internal void Invoke(object[] eventArgs)
        {
            if (!m_Target || string.IsNullOrEmpty(m_MethodName)) return;
            // A GameObject target also reaches its components' methods (a prefab reference names the object only).
            object target = m_Target;
            MethodInfo method = Find(target.GetType(), eventArgs);
            // Falling back to the GameObject's components has no counterpart in Unity. There a
            // persistent call's method must be on the target object's own type.
            if (method == null && m_Target is GameObject go)
                foreach (Component c in go.GetComponents<Component>())
                    if ((method = Find(c.GetType(), eventArgs)) != null) { target = c; break; }
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + m_MethodName + " on " + m_Target.name);
                return;
            }
            object[] args = Array.Empty<object>();
            if (method.GetParameters().Length == 1)
            {
                Type p = method.GetParameters()[0].ParameterType;
                if (m_Mode == PersistentListenerMode.EventDefined && eventArgs.Length == 1) args = new[] { eventArgs[0] };
                else if (p == typeof(int)) args = new object[] { m_IntArgument };
                else if (p == typeof(float)) args = new object[] { m_FloatArgument };
                else if (p == typeof(string)) args = new object[] { m_StringArgument };
                else if (p == typeof(bool)) args = new object[] { m_BoolArgument };
                else args = new object[] { m_ObjectArgument ? m_ObjectArgument : null };
            }
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Most derived first; the parameter count wanted follows the mode (EventDefined: the event's arity).
        MethodInfo Find(Type type, object[] eventArgs)
        {
            int wanted = m_Mode == PersistentListenerMode.Void ? 0 : m_Mode == PersistentListenerMode.EventDefined ? eventArgs.Length : 1;
            MethodInfo fallback = null;
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != m_MethodName || m.GetParameters().Length > 1) continue;
                    if (m.GetParameters().Length == wanted) return m;
                    // A same-named method whose parameter count doesn't match the mode is still
                    // used as a fallback. Unity needs the signature that the listener mode
                    // defines, so such a call would not resolve there.
                    fallback ??= m;
                }
            return fallback;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call?.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => (m_listeners ??= new List<UnityAction>()).Add(call);
        public void RemoveListener(UnityAction call) => m_listeners?.Remove(call);
        public void RemoveAllListeners() => m_listeners?.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            if (m_listeners == null) return;
            foreach (UnityAction a in m_listeners.ToArray()) a();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => (m_listeners ??= new List<UnityAction<T0>>()).Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_listeners?.Remove(call);
        public void RemoveAllListeners() => m_listeners?.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            if (m_listeners == null) return;
            foreach (UnityAction<T0> a in m_listeners.ToArray()) a(arg0);
        }
    }
}
