using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Helpers for reporting and rethrowing exceptions.
    /// </summary>
    public static class ExceptionExtensions
    {
        private static readonly MethodInfo InternalPreserveStackTrace =
            typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// The messages of the exception and of all its inner exceptions (every one of an
        /// AggregateException), outermost first, joined by " ---> ".
        /// </summary>
        public static string ToAggregatedErrorMessage(this Exception exception)
        {
            var aggregate = exception as AggregateException;
            var inner = aggregate != null
                ? (IEnumerable<Exception>)aggregate.InnerExceptions
                : (exception.InnerException != null ? new[] { exception.InnerException } : new Exception[0]);

            return string.Join(" ---> ", new[] { exception.Message }.Concat(inner.Select(ToAggregatedErrorMessage)));
        }

        /// <summary>
        /// Keeps the current stack trace when the exception is thrown again with "throw exception;".
        /// </summary>
        public static void PreserveStackTrace(this Exception exception)
        {
            InternalPreserveStackTrace.Invoke(exception, null);
        }
    }
}
