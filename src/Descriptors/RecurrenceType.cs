/*
 * Serializable recurrence kinds with explicit values. Value 4 is not used, so the yearly kinds are
 * 5 and 6.
 */
using System;
using Tallerel.Interchange;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public enum RecurrenceType
    {
        RecursDaily = 0,
        RecursWeekly = 1,
        RecursMonthly = 2,
        RecursMonthNth = 3,
        RecursYearly = 5,
        RecursYearNth = 6
    }
}
