/*
 * Dispatches messages to subscriber objects by reflection. Subscribe registers each public method
 * named HandleEvent under the type of its first parameter, and Publish calls every handler
 * registered for the message's exact runtime type. Subscribers are held through weak references,
 * so subscribing does not keep them alive. A handler whose target is gone is dropped the next time
 * a message of its type is published.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class NotificationSystem
{
    private static readonly Dictionary<Type, List<WeakNotificationHandler>> _handlers = new Dictionary<Type, List<WeakNotificationHandler>>();

    /// <summary>
    /// Called with the subscriber and the return value whenever a HandleEvent method returns
    /// non-null; void methods yield null from Invoke and skip it. The default does nothing.
    /// </summary>
    public static Action<object, object> HandlerResultProcessing = (target, result) =>
    {
    };

    public static void Subscribe(object subscriber, bool allMessage = false)
    {
        if (subscriber == null) throw new ArgumentNullException("subscriber");

        lock (_handlers)
        {
            if (allMessage == true)
            {
            }
            else
            {
                var methods = subscriber.GetType().GetMethods();
                foreach (var method in methods)
                {
                    if (method.Name == "HandleEvent")
                    {
                        var parameter = method.GetParameters()[0].ParameterType;
                        List<WeakNotificationHandler> handlers = null;
                        if (!_handlers.ContainsKey(parameter))
                        {
                            handlers = new List<WeakNotificationHandler>();
                            _handlers.Add(parameter, handlers);
                        }
                        else
                        {
                            handlers = _handlers[parameter];
                        }
                        // Subscribing the same object twice registers its methods twice, so each
                        // message would reach it twice.
                        handlers.Add(new WeakNotificationHandler(subscriber, method, false));
                    }
                }
            }
        }
    }

    public static void Publish(object message)
    {
        // Runs the dispatch on the calling thread, before Publish returns.
        Publish(message, action => action());
    }

    public static void Publish<T>(T message)
    {
        // Casting to object means the lookup uses the runtime type, not T; a handler declared for
        // a base type or interface receives nothing.
        Publish((object)message);
    }

    private static void Publish(object message, Action<Action> marshal)
    {
        if (message == null) throw new ArgumentNullException("message");
        if (marshal == null) throw new ArgumentNullException("marshal");

        Type messageType = message.GetType();

        lock (_handlers)
        {
            List<WeakNotificationHandler> toNotify;
            if (_handlers.TryGetValue(messageType, out toNotify))
            {
                marshal(() =>
                {
                    lock (_handlers)
                    {
                        // Walking backwards lets RemoveAt drop dead handlers without skipping the
                        // next entry; the nested lock on the same object is re-entrant on the same
                        // thread.
                        for (int i = (toNotify.Count - 1); i >= 0; i--)
                        {
                            WeakNotificationHandler handler = toNotify[i];
                            if (handler.Handle(message) == false)
                            {
                                toNotify.RemoveAt(i);
                            }
                        }
                    }
                });
            }
        }
    }

    private class WeakNotificationHandler
    {
        private readonly WeakReference _weakReference;
        private readonly MethodInfo _method;

        public WeakNotificationHandler(object handler, MethodInfo method, bool anyMessage)
        {
            _weakReference = new WeakReference(handler);
            _method = method;
        }

        public bool IsDead
        {
            get { return (_weakReference.Target == null); }
        }

        public bool Matches(object instance)
        {
            return (_weakReference.Target == instance);
        }

        public bool Handle(object message)
        {
            object target = _weakReference.Target;
            // Equals(null) also catches a destroyed Unity object, which still exists in memory but
            // reports itself as null.
            if ((target == null || target.Equals(null)))
            {
                return false;
            }

            object result = _method.Invoke(target, new object[] { message });
            if (result != null)
            {
                HandlerResultProcessing(target, result);
            }
            return true;
        }
    }
}
