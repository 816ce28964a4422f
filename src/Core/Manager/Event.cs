/*
 * Two immutable holders for the event system. Event carries the sender context, an event name and
 * the argument array. EventReference pairs a Lua listener function with a tag and a flag that
 * marks it for a single call.
 */
using LuaInterface;

namespace Core.Manager
{
    internal class Event
    {
        private object _context;
        private string _name;
        private object[] _data;

        /// <summary>
        /// The data array is stored by reference, so later changes by the caller are visible
        /// through data.
        /// </summary>
        public Event(object context, string name, object[] data)
        {
            _context = context;
            _name = name;
            _data = data;
        }

        public object context
        {
            get { return _context; }
        }

        public string name
        {
            get { return _name; }
        }

        public object[] data
        {
            get { return _data; }
        }
    }

    internal class EventReference
    {
        private LuaFunction _listener;
        private string _tag;
        private bool _isOnce;

        public EventReference(LuaFunction listener, string tag, bool isOnce)
        {
            _listener = listener;
            _tag = tag;
            _isOnce = isOnce;
        }

        public LuaFunction listener
        {
            get { return _listener; }
        }

        public string tag
        {
            get { return _tag; }
        }

        public bool isOnce
        {
            get { return _isOnce; }
        }
    }
}
