/*
 * Picks the localized busy-dialog status text from a sync request's action and, for updates, from
 * the appointment's recurrence state.
 */
namespace QuabeLio.Localization
{
    using Booking;
    using Descriptors;

    using QuabeLio;

    public static class SyncRequestLocalizationExtensions
    {
        public static string GetBusyDialogStatusMessage(this SyncRequest syncRequest, RecurrenceState recurrenceState)
        {
            // Delete and Cancel each get their own text whatever the recurrence state.
            switch (syncRequest.Action)
            {
                case SyncAction.Update:
                    if (recurrenceState == RecurrenceState.ApptMaster)
                    {
                        return Localizer.Localize(Messages.CompletingRecurrenceInTallerelBooking);
                    }
                    // Updates of anything but a recurrence master, and Copy requests, end at the
                    // generic processing message below.
                    break;

                case SyncAction.Delete:
                    return Localizer.Localize(Messages.DeletingTheMeetingInTallerelBooking);

                case SyncAction.Cancel:
                    return Localizer.Localize(Messages.CancellingTheMeetingInTallerelBooking);
            }

            return Localizer.Localize(Messages.ProcessingTheMeetingInTallerelBooking);
        }
    }
}
