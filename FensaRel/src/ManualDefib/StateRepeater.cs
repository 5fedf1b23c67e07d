/*
 * A polled repeating timer driven by the caller's millisecond clock. `Start` schedules the first
 * run one interval after the last time passed in, and `Tick` runs the callback once it is due. The
 * next run is scheduled from the tick's time before the callback is invoked, so the callback can
 * call `Stop` or `Start`. Example: last time 1000 and `Start(500)` give a due time of 1500, and
 * `Tick(1600)` runs it with the next run due at 2100.
 */
using System;

namespace FensaRel.ManualDefib {
    public class StateRepeater
    {
        private int _currentTime;
        private int _nextExecutionTime = int.MaxValue;
        private int _time;
        private Action<dynamic> _action;
        private dynamic _data;

        /// <summary>
        /// Updates the clock without running anything, so a following `Start` measures from this
        /// time.
        /// </summary>
        public void Sync(int now)
        {
            _currentTime = now;
        }

        public void Tick(int now)
        {
            _currentTime = now;
            if (_action != null && _nextExecutionTime <= _currentTime)
            {
                ScheduleNext();
                _action(_data);
            }
        }

        public void Stop()
        {
            _nextExecutionTime = Int32.MaxValue;
            _time = 0;
            _action = null;
            _data = null;
        }

        public void Start(int intervalMs, Action<dynamic> callback, dynamic data = null)
        {
            _time = intervalMs;
            _action = callback;
            _data = data;
            ScheduleNext();
        }

        private void ScheduleNext()
        {
            _nextExecutionTime = _currentTime + _time;
        }
    }
}
