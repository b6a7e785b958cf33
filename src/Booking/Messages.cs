/*
 * Exposes each user-facing message as a static Localizable bound to a key in the MessageResources
 * class. Every field is built through CreateForKey when the class is first initialized, and each
 * key literal repeats its field name. Callers read these fields directly and share one Localizable
 * instance per message.
 */
using Tallerel.Localization;
using QuabeLio.Booking.Properties;

namespace QuabeLio.Booking
{
    /// <summary>
    /// Contains all localizable messages used by the add-in.
    /// </summary>
    public class Messages
    {
        /// <summary>
        /// Binds a key to MessageResources through Localizable.Create; keeping the type argument in
        /// this one place ties every field to the same resource class.
        /// </summary>
        private static Localizable CreateForKey(string resourceKey)
        {
            return Localizable.Create<MessageResources>(resourceKey);
        }

        /// <summary>
        /// Static initializers run once, in textual order, before the class is first used, so every
        /// reader of a field gets the same Localizable instance.
        /// </summary>
        public static Localizable PleaseWait = CreateForKey("PleaseWait");

        /// <summary>
        /// The key string is a separate literal from the field name, so renaming a field leaves its
        /// key unchanged, and changing a key needs a matching entry in MessageResources.
        /// </summary>
        public static Localizable LackOutlookModifyPermission = CreateForKey("LackOutlookModifyPermission");

        /// <summary>
        /// The fields are not readonly, so an assignment anywhere replaces the message for all
        /// later readers.
        /// </summary>
        public static Localizable PrincipalNotLoggedIn = CreateForKey("PrincipalNotLoggedIn");

        public static Localizable AppointmentOwnerNotTallerelUser = CreateForKey("AppointmentOwnerNotTallerelUser");

        public static Localizable PrincipalNotSecretaryForAppointmentOwner = CreateForKey("PrincipalNotSecretaryForAppointmentOwner");

        public static Localizable AppointmentIsMeetingInvitation = CreateForKey("AppointmentIsMeetingInvitation");

        public static Localizable ExistingRecurrenceNotSupported = CreateForKey("ExistingRecurrenceNotSupported");

        public static Localizable InfiniteRecurrenceNotSupported = CreateForKey("InfiniteRecurrenceNotSupported");

        public static Localizable UnableToFindOccurrence = CreateForKey("UnableToFindOccurrence");

        public static Localizable IfAppointmentIsSavedMeetingWillBeDeleted = CreateForKey("IfAppointmentIsSavedMeetingWillBeDeleted");

        public static Localizable OpenIndividualAppointments = CreateForKey("OpenIndividualAppointments");

        public static Localizable SaveAppointmentToCreateRecurrence = CreateForKey("SaveAppointmentToCreateRecurrence");

        public static Localizable RecurrenceToBeDeleted = CreateForKey("RecurrenceToBeDeleted");

        public static Localizable PastAppointmentNotSupported = CreateForKey("PastAppointmentNotSupported");

        public static Localizable AppointmentPeriodChangedBookingsWillBeRecheduled = CreateForKey("AppointmentPeriodChangedBookingsWillBeRecheduled");

        public static Localizable InvitedResourceIsUnavailableAtTimeSlot = CreateForKey("InvitedResourceIsUnavailableAtTimeSlot");

        public static Localizable NoBookingsOnMeeting = CreateForKey("NoBookingsOnMeeting");

        public static Localizable UnableToStart = CreateForKey("UnableToStart");

        public static Localizable ServerUrlNotSpecified = CreateForKey("ServerUrlNotSpecified");

        public static Localizable ServerUrlFormatInvalid = CreateForKey("ServerUrlFormatInvalid");

        public static Localizable CouldNotConnectToServer = CreateForKey("CouldNotConnectToServer");

        public static Localizable OutlookNotConnectedToExchange = CreateForKey("OutlookNotConnectedToExchange");

        public static Localizable ErrorInitializeAddin = CreateForKey("ErrorInitializeAddin");

        public static Localizable NewVersionAvailable = CreateForKey("NewVersionAvailable");

        public static Localizable NoVersionAvailable = CreateForKey("NoVersionAvailable");

        public static Localizable RecurrenceChangesNotSupported = CreateForKey("RecurrenceChangesNotSupported");

        public static Localizable SaveAppointmentToReschedule = CreateForKey("SaveAppointmentToReschedule");

        public static Localizable Synchronizing = CreateForKey("Synchronizing");

        /// <summary>
        /// Keys may contain digits, as here; they are plain strings passed unchanged to
        /// Localizable.Create.
        /// </summary>
        public static Localizable RequiresMinimum2003SP2 = CreateForKey("RequiresMinimum2003SP2");

        /// <summary>
        /// Start and end of a synchronization status are separate keys, so each text can be
        /// localized on its own.
        /// </summary>
        public static Localizable SyncStatusStart = CreateForKey("SyncStatusStart");

        public static Localizable SyncStatusEnd = CreateForKey("SyncStatusEnd");

        public static Localizable CompletingRecurrenceInTallerelBooking = CreateForKey("CompletingRecurrenceInTallerelBooking");

        public static Localizable DeletingTheMeetingInTallerelBooking = CreateForKey("DeletingTheMeetingInTallerelBooking");

        public static Localizable CancellingTheMeetingInTallerelBooking = CreateForKey("CancellingTheMeetingInTallerelBooking");

        public static Localizable ProcessingTheMeetingInTallerelBooking = CreateForKey("ProcessingTheMeetingInTallerelBooking");

        public static Localizable UnableToOpenDefaultBrowser = CreateForKey("UnableToOpenDefaultBrowser");

        public static Localizable ServerRespondedWithAnError = CreateForKey("ServerRespondedWithAnError");

        public static Localizable VSTO4IssueOutlookNeedsToBeRestarted = CreateForKey("VSTO4IssueOutlookNeedsToBeRestarted");

        public static Localizable VSTO4IssueNeedsToBeRepaired = CreateForKey("VSTO4IssueNeedsToBeRepaired");

        public static Localizable ErrorEncountered = CreateForKey("ErrorEncountered");

        public static Localizable AddInSuspended = CreateForKey("AddInSuspended");

        public static Localizable SynchronizationWarningMessage = CreateForKey("SynchronizationWarningMessage");

        public static Localizable IncompatibleInternetExplorerSettings = CreateForKey("IncompatibleInternetExplorerSettings");

        /// <summary>
        /// The key is passed verbatim, so the resource entry must match this long name exactly.
        /// </summary>
        public static Localizable PleaseContactYourSystemAdministratorToResolveTheIssue = CreateForKey("PleaseContactYourSystemAdministratorToResolveTheIssue");

        /// <summary>
        /// This is a short fragment rather than a full message; the caller combines it with other
        /// text.
        /// </summary>
        public static Localizable MustBe = CreateForKey("MustBe");
    }
}
