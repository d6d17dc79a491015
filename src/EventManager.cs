using System;
using System.Collections.Generic;

namespace mobi.garnodor
{
    /// <summary>
    /// Named game events (see util/EventName) with plain callbacks. Triggering an event nobody
    /// listens to does nothing.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<string, List<Action>> Listeners = new Dictionary<string, List<Action>>();

        public static void AddListener(string eventName, Action listener)
        {
            if (!Listeners.TryGetValue(eventName, out var list))
            {
                list = new List<Action>();
                Listeners[eventName] = list;
            }

            list.Add(listener);
        }

        public static void RemoveListener(string eventName, Action listener)
        {
            if (Listeners.TryGetValue(eventName, out var list))
                list.Remove(listener);
        }

        /// <summary>
        /// Calls the listeners in the order they were added.
        /// </summary>
        public static void TriggerEvent(string eventName)
        {
            if (!Listeners.TryGetValue(eventName, out var list))
                return;

            foreach (var listener in list.ToArray())
                listener();
        }
    }
}
