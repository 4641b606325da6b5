/*
 * Routes decoded server replies to per-request handlers, pairing each reply with a request name by
 * its position in the name list. GetMethod searches the classes in m_parseMethods for a public
 * method with that name. If one is found it is invoked with the payload and the caller's listener;
 * otherwise the listener is called directly with true. Error replies go to ParseFailed, which
 * calls the listeners with false and then publishes a ParseFailedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

namespace EVDENIX.Unity
{
    public class ParseManager
    {
        /// <summary>
        /// Type names resolved with Type.GetType, so each needs its namespace, plus an assembly
        /// name for types outside this assembly; when two classes share a method name, the earlier
        /// entry wins.
        /// </summary>
        public List<string> m_parseMethods = new List<string>();

        public ParseManager()
        {
        }

        private MethodInfo GetMethod(string p_methodName)
        {
            MethodInfo rMethodInfo = null;

            for (int i = 0; i < m_parseMethods.Count; i++)
            {
                string methodClassName = m_parseMethods[i];

                Type classType = Type.GetType(methodClassName);

                rMethodInfo = classType.GetMethod(p_methodName);

                if (rMethodInfo != null)
                {
                    break;
                }
            }

            return rMethodInfo;
        }

        /// <summary>
        /// Entries are handled in order until the first one without "success". With three entries
        /// where the second holds "error", the first listener gets its payload, ParseFailed gets
        /// names two and three, and the third entry is never read.
        /// </summary>
        public void ParseBatching(List<object> p_response, List<string> p_methodsName, IDictionary p_listeners, string p_requestID)
        {
            for (int i = 0; i < p_response.Count; i++)
            {
                IDictionary values = p_response[i] as IDictionary;

                if (values.Contains("success"))
                {
                    string methodName = p_methodsName[i];

                    MethodInfo methodInfo = this.GetMethod(methodName);

                    Action<IDictionary, bool> listener = null;

                    if (p_listeners.Contains(methodName))
                    {
                        listener = (Action<IDictionary, bool>)p_listeners[methodName];
                    }

                    if (methodInfo != null)
                    {
                        object[] param = new object[]{values["success"] as IDictionary, listener};

                        // The method is invoked with a null target, so the found method must be
                        // static and take the payload and the listener, which may be null; the
                        // listener is only handed over here, not called.
                        methodInfo.Invoke(null, param);
                    }
                    else if (listener != null)
                    {
                        listener(values["success"] as IDictionary, true);
                    }
                }
                else if (values.Contains("error"))
                {
                    // ParseFailed notifies the listeners from this entry onward, not the ones
                    // already called with success above.
                    ParseFailed(values, p_methodsName.GetRange(i, p_methodsName.Count - i), p_listeners, p_requestID);
                    break;
                }
                else
                {
                    ParseFailed(null, p_methodsName, p_listeners, p_requestID);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the first name is used, and an "error" reply fails every listed request without a
        /// method lookup.
        /// </summary>
        public void Parse(object p_response, List<string> p_methodsName, IDictionary p_listeners, string p_requestID)
        {
            IDictionary values = p_response as IDictionary;

            if (values.Contains("error"))
            {
                ParseFailed(values, p_methodsName, p_listeners, p_requestID);
                return;
            }

            string methodName = p_methodsName[0];

            MethodInfo methodInfo = this.GetMethod(methodName);

            Action<IDictionary, bool> listener = null;

            if (p_listeners.Contains(methodName))
            {
                listener = (Action<IDictionary, bool>)p_listeners[methodName];
            }

            if (methodInfo != null)
            {
                object[] param = new object[]{values, listener};

                methodInfo.Invoke(null, param);
            }
            else if (listener != null)
            {
                listener(values, true);
            }
        }

        /// <summary>
        /// The as cast skips entries that are not this delegate type instead of throwing, and the
        /// event is published once per call even when no listener matched.
        /// </summary>
        public void ParseFailed(IDictionary p_error, List<string> p_methodsName, IDictionary p_listeners, string p_requestID)
        {
            for (int i = 0; i < p_methodsName.Count; i++)
            {
                string methodName = p_methodsName[i];

                if (p_listeners.Contains(methodName))
                {
                    Action<IDictionary, bool> listener = p_listeners[methodName] as Action<IDictionary, bool>;
                    if (listener != null)
                    {
                        listener(p_error, false);
                    }
                }
            }

            NotificationSystem.Publish(new ParseFailedEvent(p_error));
        }
    }
}
