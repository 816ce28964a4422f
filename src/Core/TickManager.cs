using System.Collections.Generic;
using Core.Interface;

namespace Core
{
    /// <summary>
    /// Ticks its objects in the order they were added; Engine.Update drives it once a frame.
    /// </summary>
    public class TickManager
    {
        private static TickManager _ins = new TickManager();
        private List<ITickObject> _tickObjects = new List<ITickObject>();

        public static TickManager GetIns()
        {
            return _ins;
        }

        public void Add(ITickObject tickObject)
        {
            if (!_tickObjects.Contains(tickObject))
                _tickObjects.Add(tickObject);
        }

        public void Remove(ITickObject tickObject)
        {
            _tickObjects.Remove(tickObject);
        }

        public void Update(float deltaTime)
        {
            // A copy, so a tick may add or remove objects.
            foreach (ITickObject tickObject in _tickObjects.ToArray())
                tickObject.Tick(deltaTime);
        }
    }
}
