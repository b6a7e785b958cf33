/*
 * Names the Outlook service events that Log entries are tagged with; Log writes each event by its
 * member name, so renaming a member changes what the log file shows.
 */
namespace Tallerel
{
    /// <summary>
    /// Log events of the Outlook service work (numbers 1001 and up).
    /// </summary>
    public enum OutlookServiceLogEvents
    {
        AddInInitialize = 1001,
        /// <summary>
        /// Each member after AddInInitialize counts up by one, so CalendarSync is 1004; inserting a
        /// member here renumbers every member after it.
        /// </summary>
        AppointmentDescriptorCreated,
        AppointmentDescriptorIncorrectFormat,
        CalendarSync,
        FailedToParseRecurrenceState,
        HandleAppointmentClosed,
        MapiQuery,
        OomQuery,
        PerformedSyncRequest,
        QuickBookingRenderedFetchedResourceDescriptions,
        QuickBookingRenderedPopulatedControls,
        RevaluatedRibbonCreation,
        RevaluatedRibbonCreationNoDisplayMessage,
        RevaluatedRibbonCreationStarted,
        StartAppointmentController,
        StartAppointmentControllerStarted,
        SynchronizeMeetingDescription
    }
}
