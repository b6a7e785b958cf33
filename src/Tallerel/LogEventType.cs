namespace Tallerel
{
    /// <summary>
    /// The common type of all log events: any value of the *LogEvents enums can be cast to it. The
    /// enums use disjoint numbers, so Log finds the event's name from the number.
    /// </summary>
    public enum LogEventType
    {
    }
}
