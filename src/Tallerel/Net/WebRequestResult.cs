using System;

namespace Tallerel.Net
{
    /// <summary>
    /// Outcome of a web request: the exception that made it fail, or none when it succeeded.
    /// </summary>
    public class WebRequestResult
    {
        public WebRequestResult(Exception exception)
        {
            Exception = exception;
        }

        public bool HasError
        {
            get { return Exception != null; }
        }

        public Exception Exception { get; private set; }
    }
}
