using System;
using System.Threading;

namespace Tallerel.Threading
{
    /// <summary>
    /// Runs work on the thread pool and hands any exception it throws to an error callback, so a
    /// failing work item cannot bring the process down.
    /// </summary>
    public static class SafeThreadPool
    {
        public static void Execute(Action action, Action<Exception> onError)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    onError(ex);
                }
            });
        }
    }
}
