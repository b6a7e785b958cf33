namespace Tallerel
{
    /// <summary>
    /// Log events of exceptions nothing else handled (numbers 4001 and up).
    /// </summary>
    public enum UnhandledLogEvents
    {
        BookingAddinUnhandledExceptions = 4001
    }
}
