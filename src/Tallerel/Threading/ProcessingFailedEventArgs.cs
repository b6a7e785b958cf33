using System;

namespace Tallerel.Threading
{
    /// <summary>
    /// Carries the exception an <see cref="ActionQueue"/> action threw.
    /// </summary>
    public class ProcessingFailedEventArgs : EventArgs
    {
        public ProcessingFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
