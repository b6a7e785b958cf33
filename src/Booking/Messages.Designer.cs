using System.Globalization;
using System.Resources;
using Tallerel.Localization;

namespace QuabeLio.Booking
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class MessageResources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QuabeLio.Booking.Localization.MessageResources", typeof(MessageResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string AddInSuspended {
            get {
                return ResourceManager.GetString("AddInSuspended", resourceCulture);
            }
        }

        internal static string AppointmentIsMeetingInvitation {
            get {
                return ResourceManager.GetString("AppointmentIsMeetingInvitation", resourceCulture);
            }
        }

        internal static string AppointmentOwnerNotTallerelUser {
            get {
                return ResourceManager.GetString("AppointmentOwnerNotTallerelUser", resourceCulture);
            }
        }

        internal static string AppointmentPeriodChangedBookingsWillBeRecheduled {
            get {
                return ResourceManager.GetString("AppointmentPeriodChangedBookingsWillBeRecheduled", resourceCulture);
            }
        }

        internal static string CancellingTheMeetingInTallerelBooking {
            get {
                return ResourceManager.GetString("CancellingTheMeetingInTallerelBooking", resourceCulture);
            }
        }

        internal static string CompletingRecurrenceInTallerelBooking {
            get {
                return ResourceManager.GetString("CompletingRecurrenceInTallerelBooking", resourceCulture);
            }
        }

        internal static string CouldNotConnectToServer {
            get {
                return ResourceManager.GetString("CouldNotConnectToServer", resourceCulture);
            }
        }

        internal static string DeletingTheMeetingInTallerelBooking {
            get {
                return ResourceManager.GetString("DeletingTheMeetingInTallerelBooking", resourceCulture);
            }
        }

        internal static string ErrorEncountered {
            get {
                return ResourceManager.GetString("ErrorEncountered", resourceCulture);
            }
        }

        internal static string ErrorInitializeAddin {
            get {
                return ResourceManager.GetString("ErrorInitializeAddin", resourceCulture);
            }
        }

        internal static string ExistingRecurrenceNotSupported {
            get {
                return ResourceManager.GetString("ExistingRecurrenceNotSupported", resourceCulture);
            }
        }

        internal static string IfAppointmentIsSavedMeetingWillBeDeleted {
            get {
                return ResourceManager.GetString("IfAppointmentIsSavedMeetingWillBeDeleted", resourceCulture);
            }
        }

        internal static string IncompatibleInternetExplorerSettings {
            get {
                return ResourceManager.GetString("IncompatibleInternetExplorerSettings", resourceCulture);
            }
        }

        internal static string InfiniteRecurrenceNotSupported {
            get {
                return ResourceManager.GetString("InfiniteRecurrenceNotSupported", resourceCulture);
            }
        }

        internal static string InvitedResourceIsUnavailableAtTimeSlot {
            get {
                return ResourceManager.GetString("InvitedResourceIsUnavailableAtTimeSlot", resourceCulture);
            }
        }

        internal static string LackOutlookModifyPermission {
            get {
                return ResourceManager.GetString("LackOutlookModifyPermission", resourceCulture);
            }
        }

        internal static string MustBe {
            get {
                return ResourceManager.GetString("MustBe", resourceCulture);
            }
        }

        internal static string NewVersionAvailable {
            get {
                return ResourceManager.GetString("NewVersionAvailable", resourceCulture);
            }
        }

        internal static string NoBookingsOnMeeting {
            get {
                return ResourceManager.GetString("NoBookingsOnMeeting", resourceCulture);
            }
        }

        internal static string NoVersionAvailable {
            get {
                return ResourceManager.GetString("NoVersionAvailable", resourceCulture);
            }
        }

        internal static string OpenIndividualAppointments {
            get {
                return ResourceManager.GetString("OpenIndividualAppointments", resourceCulture);
            }
        }

        internal static string OutlookNotConnectedToExchange {
            get {
                return ResourceManager.GetString("OutlookNotConnectedToExchange", resourceCulture);
            }
        }

        internal static string PastAppointmentNotSupported {
            get {
                return ResourceManager.GetString("PastAppointmentNotSupported", resourceCulture);
            }
        }

        internal static string PleaseContactYourSystemAdministratorToResolveTheIssue {
            get {
                return ResourceManager.GetString("PleaseContactYourSystemAdministratorToResolveTheIssue", resourceCulture);
            }
        }

        internal static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }

        internal static string PrincipalNotLoggedIn {
            get {
                return ResourceManager.GetString("PrincipalNotLoggedIn", resourceCulture);
            }
        }

        internal static string PrincipalNotSecretaryForAppointmentOwner {
            get {
                return ResourceManager.GetString("PrincipalNotSecretaryForAppointmentOwner", resourceCulture);
            }
        }

        internal static string ProcessingTheMeetingInTallerelBooking {
            get {
                return ResourceManager.GetString("ProcessingTheMeetingInTallerelBooking", resourceCulture);
            }
        }

        internal static string RecurrenceChangesNotSupported {
            get {
                return ResourceManager.GetString("RecurrenceChangesNotSupported", resourceCulture);
            }
        }

        internal static string RecurrenceToBeDeleted {
            get {
                return ResourceManager.GetString("RecurrenceToBeDeleted", resourceCulture);
            }
        }

        internal static string RequiresMinimum2003SP2 {
            get {
                return ResourceManager.GetString("RequiresMinimum2003SP2", resourceCulture);
            }
        }

        internal static string SaveAppointmentToCreateRecurrence {
            get {
                return ResourceManager.GetString("SaveAppointmentToCreateRecurrence", resourceCulture);
            }
        }

        internal static string SaveAppointmentToReschedule {
            get {
                return ResourceManager.GetString("SaveAppointmentToReschedule", resourceCulture);
            }
        }

        internal static string ServerRespondedWithAnError {
            get {
                return ResourceManager.GetString("ServerRespondedWithAnError", resourceCulture);
            }
        }

        internal static string ServerUrlFormatInvalid {
            get {
                return ResourceManager.GetString("ServerUrlFormatInvalid", resourceCulture);
            }
        }

        internal static string ServerUrlNotSpecified {
            get {
                return ResourceManager.GetString("ServerUrlNotSpecified", resourceCulture);
            }
        }

        internal static string SynchronizationWarningMessage {
            get {
                return ResourceManager.GetString("SynchronizationWarningMessage", resourceCulture);
            }
        }

        internal static string Synchronizing {
            get {
                return ResourceManager.GetString("Synchronizing", resourceCulture);
            }
        }

        internal static string SyncStatusEnd {
            get {
                return ResourceManager.GetString("SyncStatusEnd", resourceCulture);
            }
        }

        internal static string SyncStatusStart {
            get {
                return ResourceManager.GetString("SyncStatusStart", resourceCulture);
            }
        }

        internal static string UnableToFindOccurrence {
            get {
                return ResourceManager.GetString("UnableToFindOccurrence", resourceCulture);
            }
        }

        internal static string UnableToOpenDefaultBrowser {
            get {
                return ResourceManager.GetString("UnableToOpenDefaultBrowser", resourceCulture);
            }
        }

        internal static string UnableToStart {
            get {
                return ResourceManager.GetString("UnableToStart", resourceCulture);
            }
        }

        internal static string VSTO4IssueNeedsToBeRepaired {
            get {
                return ResourceManager.GetString("VSTO4IssueNeedsToBeRepaired", resourceCulture);
            }
        }

        internal static string VSTO4IssueOutlookNeedsToBeRestarted {
            get {
                return ResourceManager.GetString("VSTO4IssueOutlookNeedsToBeRestarted", resourceCulture);
            }
        }
    }
}
