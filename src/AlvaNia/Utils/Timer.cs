using System;
using Core;
using Core.Interface;

namespace AlvaNia.Utils
{
    /// <summary>
    /// Calls timerHandler every interval seconds (0: every frame) with the time since its last call,
    /// count times (0: without end). It ticks from construction on, through TickManager.
    /// </summary>
    public class Timer : ITickObject
    {
        public Action<float> timerHandler;
        private float _interval;
        private int _count;
        private float _elapsed;

        public Timer(float interval, int count)
        {
            _interval = interval;
            _count = count;
            TickManager.GetIns().Add(this);
        }

        public void Tick(float deltaTime)
        {
            _elapsed += deltaTime;
            if (_elapsed < _interval) return;
            float elapsed = _elapsed;
            _elapsed = 0f;
            if (_count > 0 && --_count == 0) TickManager.GetIns().Remove(this);
            if (timerHandler != null) timerHandler(elapsed);
        }
    }
}
