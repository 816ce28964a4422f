/*
 * Keeps a stack of cleared objects for each key, where the key is the pool name if one is given
 * and the type otherwise. GetInstance pops from that stack or constructs a new object, and
 * ReturnInstance clears an object and pushes it. Every access to the map is under a lock, so
 * threads can share the pools.
 */
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Reuses IClear objects, one pool per type (or per pool name). Returned objects are cleared.
    /// </summary>
    public static class ObjectPool
    {
        private static readonly Dictionary<object, Stack<IClear>> _pools = new Dictionary<object, Stack<IClear>>();

        public static T GetInstance<T>(string pool = null) where T : class, IClear, new()
        {
            lock (_pools)
            {
                Stack<IClear> stack;
                // A pool name must be used with one type only, because the cast throws
                // InvalidCastException if the stack holds another type. An object returned under
                // name "a" is only found by GetInstance with "a".
                if (_pools.TryGetValue(pool ?? (object)typeof(T), out stack) && stack.Count > 0)
                {
                    return (T)stack.Pop();
                }
            }
            // Construction happens outside the lock, on an empty or absent stack.
            return new T();
        }

        public static void ReturnInstance<T>(T obj, string pool = null) where T : class, IClear
        {
            if (obj == null)
            {
                return;
            }
            // Clearing happens before the push and outside the lock, so a popped object is already
            // cleared.
            obj.Clear();
            lock (_pools)
            {
                object key = pool ?? (object)typeof(T);
                Stack<IClear> stack;
                if (!_pools.TryGetValue(key, out stack))
                {
                    stack = new Stack<IClear>();
                    _pools.Add(key, stack);
                }
                // No duplicate check is made: returning the same object twice pushes it twice, and
                // two later gets can receive the same object.
                stack.Push(obj);
            }
        }

        public static void Clear()
        {
            lock (_pools)
            {
                // Drops every stack along with the pooled objects it holds.
                _pools.Clear();
            }
        }
    }
}
