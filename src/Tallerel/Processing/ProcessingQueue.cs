using System;
using System.Threading;
using Tallerel.Threading;

namespace Tallerel.Processing
{
    /// <summary>
    /// Processes items one at a time, in the order they were enqueued, on a worker thread of its
    /// own with the given apartment state. An item whose processing throws goes to
    /// <see cref="OnProcessingFailure"/>, and the queue goes on with the next one.
    /// </summary>
    public abstract class ProcessingQueue<T>
    {
        private readonly ActionQueue _queue;

        protected ProcessingQueue(ApartmentState apartmentState)
        {
            _queue = new ActionQueue(apartmentState);
        }

        public void Enqueue(T task)
        {
            _queue.Enqueue(() =>
            {
                try
                {
                    Process(task);
                }
                catch (Exception ex)
                {
                    OnProcessingFailure(task, ex);
                }
            });
        }

        protected abstract void Process(T task);

        /// <summary>
        /// Called on the worker thread when <see cref="Process"/> throws; does nothing by default.
        /// </summary>
        protected virtual void OnProcessingFailure(T task, Exception exception)
        {
        }
    }
}
