// Stand-in for the Unity engine: UnityEngine.Object (Unity's null rule, Instantiate, Destroy, Find), HideFlags, UnityException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class Object
    {
        static int s_nextId;
        readonly int m_instanceId = ++s_nextId;
        internal bool m_destroyed;
        string m_name = "";

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component c && (object)c.m_gameObject != null ? c.m_gameObject.name : m_name;
            set { if (this is Component c && (object)c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value ?? ""; }
        }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_instanceId;
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // Unity's null rule: a destroyed object compares equal to null and is false as a bool.
        internal static bool Alive(Object o) => (object)o != null && !o.m_destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        // --- Instantiate ---
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, position, rotation);

        // --- Destroy ---
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            World.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);
        public static void DestroyImmediate(Object obj)
        {
            if (Alive(obj)) World.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go)) return;
            go.transform.root.gameObject.m_dontDestroy = true;
        }

        // --- Find ---
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => World.FindObjects(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => World.FindObjects(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => World.FindObjects(type).ToArray();
    }
}
