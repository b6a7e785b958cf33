namespace Tallerel
{
    /// <summary>
    /// Log events of the add-in itself (numbers 2001 and up).
    /// </summary>
    public enum OutlookAddInLogEvents
    {
        AppointmentDefinitionCreated = 2001,
        AppointmentScenarioCreated,
        OpenedAppointment,
        RecurrenceDescriptionCreated,
        UnSupportedOutlookVersionAskedForUpdate,
        OpeningBookingSiteFailed,
        CalendarEventFailed
    }
}
