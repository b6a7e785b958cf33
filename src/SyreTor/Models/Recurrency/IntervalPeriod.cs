namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// Which matching day of a month an Nth pattern picks; Last is the month's last matching day.
    /// </summary>
    public enum IntervalPeriod
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5
    }
}
