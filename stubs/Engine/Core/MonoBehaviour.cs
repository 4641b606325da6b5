// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo mi = World.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? World.FindMethod(GetType(), methodName, 0);
            if (mi == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object[] args = mi.GetParameters().Length == 1 ? new[] { value } : null;
            return World.StartCoroutine(this, mi.Invoke(this, args) as IEnumerator, methodName);
        }
        public void StopCoroutine(IEnumerator routine) => World.StopCoroutines(this, c => c.m_routine == routine);
        public void StopCoroutine(Coroutine routine) => World.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(string methodName) => World.StopCoroutines(this, c => c.m_methodName == methodName);
        public void StopAllCoroutines() => World.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => World.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => World.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => World.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => World.CancelInvoke(this, methodName);
        public bool IsInvoking() => World.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => World.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;        // what the coroutine waits for
        internal int m_yieldFrame;     // frame in which it yielded
        internal double m_readyTime;   // for WaitForSeconds
        internal bool m_done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // Resumes the coroutine once keepWaiting is false (the engine runs it like a nested enumerator, as Unity does).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_end;
        public WaitForSecondsRealtime(float time) { m_end = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_end;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    // A background operation that finishes in a later frame (scene loads, Resources.LoadAsync).
    public class AsyncOperation : YieldInstruction
    {
        internal int m_readyFrame;
        internal Action m_complete;
        internal bool m_isDone;
        bool m_allow = true;
        public bool isDone => m_isDone;
        /// <summary>
        /// Progress only ever reads 0, 0.9 or 1 in this stub, while Unity reports intermediate
        /// values as a load advances.
        /// </summary>
        public float progress => m_isDone ? 1f : (Time.frameCount >= m_readyFrame ? 0.9f : 0f);
        /// <summary>
        /// Priority is stored but never read here, while Unity uses it to order pending async
        /// operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get => m_allow; set => m_allow = value; }
        internal AsyncOperation(Action complete)
        {
            m_complete = complete;
            m_readyFrame = Time.frameCount + 1;
            World.s_operations.Add(this);
        }
        // Called at the start of each frame by the engine; true when finished.
        internal bool TryComplete()
        {
            if (m_isDone) return true;
            if (Time.frameCount < m_readyFrame || !m_allow) return false;
            m_complete?.Invoke();
            m_isDone = true;
            return true;
        }
    }
}
