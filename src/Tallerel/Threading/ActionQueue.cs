using System;
using System.Collections.Generic;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Runs actions one at a time, in the order they were enqueued, on a worker thread of its own
    /// with the given apartment state.
    /// </summary>
    public class ActionQueue : IDisposable
    {
        private readonly Queue<Action> _actions = new Queue<Action>();
        private readonly Thread _thread;
        private bool _disposed;

        public ActionQueue(ApartmentState apartmentState)
        {
            Capacity = int.MaxValue;
            JoinTimeout = Timeout.Infinite;

            _thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _thread.SetApartmentState(apartmentState);
            _thread.Start();
        }

        /// <summary>
        /// The most actions that may wait at once; an action enqueued while the queue is full is
        /// dropped.
        /// </summary>
        public int Capacity { get; set; }

        /// <summary>
        /// When true, actions still waiting at <see cref="Dispose"/> are dropped instead of run.
        /// </summary>
        public bool DiscardRemainingOnDispose { get; set; }

        /// <summary>
        /// Milliseconds <see cref="Dispose"/> waits for the worker thread to finish
        /// (<see cref="Timeout.Infinite"/> by default).
        /// </summary>
        public int JoinTimeout { get; set; }

        /// <summary>
        /// Raised on the worker thread when an action throws; the queue goes on with the next one.
        /// </summary>
        public event EventHandler<ProcessingFailedEventArgs> ProcessingFailed;

        /// <summary>
        /// Adds an action to run; dropped when the queue is full or disposed.
        /// </summary>
        public void Enqueue(Action action)
        {
            lock (_actions)
            {
                if (_disposed || _actions.Count >= Capacity)
                {
                    return;
                }
                _actions.Enqueue(action);
                Monitor.Pulse(_actions);
            }
        }

        public void Dispose()
        {
            lock (_actions)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                if (DiscardRemainingOnDispose)
                {
                    _actions.Clear();
                }
                Monitor.Pulse(_actions);
            }

            if (Thread.CurrentThread != _thread)
            {
                _thread.Join(JoinTimeout);
            }
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (_actions)
                {
                    while (_actions.Count == 0 && !_disposed)
                    {
                        Monitor.Wait(_actions);
                    }
                    if (_actions.Count == 0)
                    {
                        return;
                    }
                    action = _actions.Dequeue();
                }

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    var handler = ProcessingFailed;
                    if (handler != null)
                    {
                        handler(this, new ProcessingFailedEventArgs(ex));
                    }
                }
            }
        }
    }
}
