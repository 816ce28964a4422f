/*
 * Maps each event type string to a list of handler delegates and calls that list when an event of
 * the same type is dispatched. AddEventListener creates the list the first time a type is used.
 * Removal works in two ways: by type and delegate, or by delegate target, which sweeps every type.
 * A list emptied by removal stays in the dictionary until RemoveAllListener clears everything.
 */
using System.Collections.Generic;

namespace AlvaNia.Events
{
    public class EventDispatcher
    {
        public delegate void OnEventHandler(Event evt);

        Dictionary<string, List<OnEventHandler>> _listeners = new Dictionary<string, List<OnEventHandler>>();

        public void AddEventListener(string type, OnEventHandler handler)
        {
            List<OnEventHandler> handlers;
            if (_listeners.ContainsKey(type))
            {
                handlers = _listeners[type];
            }
            else
            {
                handlers = new List<OnEventHandler>();
                _listeners.Add(type, handlers);
            }
            // Delegate equality compares both the target and the method, so subscribing the same
            // method on the same object twice has no effect, and each delegate appears at most
            // once per type.
            for (int i = handlers.Count - 1; i >= 0; i--)
            {
                if (handlers[i] == handler)
                {
                    return;
                }
            }
            handlers.Add(handler);
        }

        /// <summary>
        /// Matches on the delegate's Target, so it removes every handler bound to that object under
        /// all types; handlers built from static methods have a null Target and match only when
        /// null is passed.
        /// </summary>
        public void RemoveEventListener(object target)
        {
            foreach (KeyValuePair<string, List<OnEventHandler>> v in _listeners)
            {
                List<OnEventHandler> handlers = v.Value;
                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    if (handlers[i].Target == target)
                    {
                        handlers.RemoveAt(i);
                    }
                }
            }
        }

        public void RemoveEventListener(string type, OnEventHandler handler)
        {
            if (_listeners.ContainsKey(type))
            {
                List<OnEventHandler> handlers = _listeners[type];
                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    if (handlers[i] == handler)
                    {
                        handlers.RemoveAt(i);
                        // Stops at the first match, which is the only one, because
                        // AddEventListener rejects duplicates.
                        return;
                    }
                }
            }
        }

        public virtual void RemoveAllListener()
        {
            _listeners.Clear();
        }

        public virtual void DispatchEvent(Event evt)
        {
            // A null event, or a type that nobody has subscribed to, is ignored without any call.
            if (evt != null && _listeners.ContainsKey(evt.type))
            {
                List<OnEventHandler> handlers = _listeners[evt.type];
                // Runs the newest handler first, over the handlers listed when the round began. A
                // handler can remove itself or others without skipping the rest; one removed before
                // its turn is not called. Handlers added during dispatch are not called this round.
                OnEventHandler[] round = handlers.ToArray();
                for (int i = round.Length - 1; i >= 0; i--)
                {
                    if (handlers.Contains(round[i]))
                    {
                        round[i](evt);
                    }
                }
            }
        }
    }
}
