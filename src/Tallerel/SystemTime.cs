using System;

namespace Tallerel
{
    /// <summary>
    /// The clock the add-in reads; replace UtcNow to run code at another time.
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;
    }
}
