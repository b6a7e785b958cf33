namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// A group of days an Nth pattern counts: any day, Monday to Friday, or Saturday and Sunday.
    /// </summary>
    public enum DayKind
    {
        Daily,
        DailyOnWeekday,
        DailyOnWeekend
    }
}
