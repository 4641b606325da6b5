using System;
using System.Collections.Generic;

namespace EVDENIX.Unity
{
    /// <summary>
    /// A named notification as observers receive it.
    /// </summary>
    public class Notification
    {
        public string Name { get; private set; }
        public NotificationParameter Parameters { get; private set; }
        public object Sender { get; private set; }

        public Notification(object p_sender, string p_name, NotificationParameter p_parameters)
        {
            Sender = p_sender;
            Name = p_name;
            Parameters = p_parameters;
        }
    }

    /// <summary>
    /// Publish/subscribe by notification name: every handler added for a name is called by Notify.
    /// </summary>
    public static class NotificationCenter
    {
        private static Dictionary<string, List<Action<Notification>>> _observers = new Dictionary<string, List<Action<Notification>>>();

        public static void AddObserver(string p_name, Action<Notification> p_handler)
        {
            List<Action<Notification>> l_handlers;
            if (!_observers.TryGetValue(p_name, out l_handlers))
            {
                l_handlers = new List<Action<Notification>>();
                _observers.Add(p_name, l_handlers);
            }
            l_handlers.Add(p_handler);
        }

        /// <summary>
        /// Removes one registration of the handler (same method on the same object).
        /// </summary>
        public static void RemoveObserver(string p_name, Action<Notification> p_handler)
        {
            List<Action<Notification>> l_handlers;
            if (_observers.TryGetValue(p_name, out l_handlers))
            {
                l_handlers.Remove(p_handler);
            }
        }

        public static void Notify(object p_sender, string p_name, NotificationParameter p_parameters = null)
        {
            List<Action<Notification>> l_handlers;
            if (p_name != null && _observers.TryGetValue(p_name, out l_handlers))
            {
                Notification l_notification = new Notification(p_sender, p_name, p_parameters);

                // A copy, as handlers may add or remove observers while being called.
                List<Action<Notification>> l_copy = new List<Action<Notification>>(l_handlers);
                for (int i = 0; i < l_copy.Count; i++)
                {
                    l_copy[i](l_notification);
                }
            }
        }
    }
}
