// Stand-in for the Unity engine: Handheld and the Android Java bridge. There is no device player and no JVM:
// calls are logged and answer default values.
using System;

namespace UnityEngine
{
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path)
        {
            Debug.Log("PlayFullScreenMovie " + path);
            return true;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string m_className;

        public AndroidJavaObject(string className, params object[] args) { m_className = className; }

        public void CallStatic(string methodName, params object[] args) =>
            Debug.Log("AndroidJavaObject " + m_className + "." + methodName + " (no JVM)");
        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("AndroidJavaObject " + m_className + "." + fieldName + " (no JVM)");
            return default;
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
