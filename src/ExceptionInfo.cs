/*
 * Plain data holder with two start times, a subject and a deleted flag.
 */
namespace QuabeLio
{
    using System;

    public class ExceptionInfo
    {
        public DateTime OriginalStartTime;

        public DateTime CurrentStartTime;

        public string AlternateSubject;

        public bool IsDeleted;
    }
}
