using System;

namespace QuabeLio.Descriptors
{
    /// <summary>
    /// Days of a recurrence, as the bits of Outlook's DayOfWeekMask. Member names equal those of
    /// System.DayOfWeek, since single days are converted by name.
    /// </summary>
    [Serializable]
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
