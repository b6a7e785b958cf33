using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Runs the last scheduled action once, on a timer thread, after no new action has been
    /// scheduled for the quiet period. Each call to <see cref="Schedule"/> restarts the wait.
    /// </summary>
    public class Debouncer : IDisposable
    {
        private readonly TimeSpan _delay;
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private Action _pending;
        private bool _disposed;

        public Debouncer(TimeSpan delay)
        {
            _delay = delay;
            _timer = new Timer(OnElapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Replaces any pending action with <paramref name="action"/> and restarts the quiet period.
        /// Ignored once the debouncer is disposed.
        /// </summary>
        public void Schedule(Action action)
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _pending = action;
                _timer.Change(_delay, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Drops the pending action, if any, and stops the timer.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _pending = null;
                _timer.Dispose();
            }
        }

        private void OnElapsed(object state)
        {
            Action action;
            lock (_lock)
            {
                action = _pending;
                _pending = null;
            }

            if (action != null)
            {
                action();
            }
        }
    }
}
