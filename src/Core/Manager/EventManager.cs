using System.Collections.Generic;
using LuaInterface;
using Core.Interface;

namespace Core.Manager
{
    /// <summary>
    /// Named events for Lua listeners. Dispatch may come from socket threads, so events are queued
    /// and handed out on the main thread by a TickManager object: each listener of the name is
    /// called with the event's data, a once-listener only the first time.
    /// </summary>
    public static class EventManager
    {
        private static Dictionary<string, List<EventReference>> _listeners = new Dictionary<string, List<EventReference>>();
        private static Queue<Event> _events = new Queue<Event>();

        static EventManager()
        {
            TickManager.GetIns().Add(new Ticker());
        }

        public static void AddListener(string name, LuaFunction listener, string tag, bool isOnce)
        {
            List<EventReference> refs;
            if (!_listeners.TryGetValue(name, out refs))
            {
                refs = new List<EventReference>();
                _listeners.Add(name, refs);
            }
            refs.Add(new EventReference(listener, tag, isOnce));
        }

        /// <summary>
        /// Removes the listeners of this name that were added with this tag.
        /// </summary>
        public static void RemoveListener(string name, string tag)
        {
            List<EventReference> refs;
            if (_listeners.TryGetValue(name, out refs))
            {
                refs.RemoveAll((EventReference r) => { return r.tag == tag; });
            }
        }

        public static void Dispatch(object context, string name, params object[] data)
        {
            lock (_events)
            {
                _events.Enqueue(new Event(context, name, data));
            }
        }

        private static void _Flush()
        {
            while (true)
            {
                Event evt;
                lock (_events)
                {
                    if (_events.Count == 0)
                    {
                        return;
                    }
                    evt = _events.Dequeue();
                }
                List<EventReference> refs;
                if (!_listeners.TryGetValue(evt.name, out refs))
                {
                    continue;
                }
                foreach (EventReference r in refs.ToArray())
                {
                    if (r.isOnce)
                    {
                        refs.Remove(r);
                    }
                    r.listener.Call(evt.data);
                }
            }
        }

        private class Ticker : ITickObject
        {
            public void Tick(float deltaTime)
            {
                _Flush();
            }
        }
    }
}
