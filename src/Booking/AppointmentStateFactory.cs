/*
 * Decides which state an Outlook appointment's booking pane starts in. The constructor copies
 * everything it needs from the appointment once. GetInitialState waits for the processor to go
 * idle. It then runs the permission and connection checks in a fixed priority order and returns a
 * disabled state carrying the first failure message. If every check passes, the server's
 * appointment status decides between the Tallerel and non-Tallerel states, and IsRecurring decides
 * between the recurring and non-recurring variants. The server status is fetched at most once per
 * instance and shared by every check that reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Tallerel;
using Tallerel.Interchange;
using Tallerel.Localization;
using Tallerel.Processing;
using QuabeLio.Booking.AppointmentStates;
using QuabeLio.Localization;
using QuabeLio.Net;
using QuabeLio.Services;

namespace QuabeLio.Booking
{
    public class AppointmentStateFactory
    {
        /// <summary>
        /// Built once in the static constructor and left empty when every browser feature is
        /// supported, which is what the last check in GetDisplayMessageIfUnauthorized tests for.
        /// </summary>
        private static readonly string _incompatibleInternetExplorerSettingsDisplayMessage;

        private readonly IOutlookContext context;     
        private readonly bool IsInfiniteRecurrence;

        private readonly AppointmentStateSnapshot Snapshot;
        private readonly bool IsMeetingInvitation;
        private readonly string Location;

        private readonly ITallerelHttpSession session;
        private readonly IApplicationService service;

        private readonly string appointmentOwnerDistinguishedName;

        private readonly bool hasOutlookModifyPermission;
        private readonly bool isNew;

        private readonly RecurrenceState recurrenceState;
        /// <summary>
        /// Not readonly because GetTallerelAppointmentStatus fills it on first use; null means it
        /// has not been fetched yet.
        /// </summary>
        private TallerelAppointmentStatus appointmentStatus;


        private readonly Descriptors.AppointmentId Id;
        private readonly bool IsRecurring;

        /// <summary>
        /// Runs once per process before first use, so browser feature settings changed afterwards
        /// are not picked up.
        /// </summary>
        static AppointmentStateFactory()
        {
            var messageBuilder = new StringBuilder();

            var unsupportedFeatures = UnsupportedInternetExploreFeatureControl.GetUnsupportedFeatures(InternetExplorer.GetFeatures()).ToList();
            // With no unsupported features nothing is appended, so the stored message stays empty.
            if (unsupportedFeatures.Any())
            {
                messageBuilder.AppendLine(Localizer.Localize(Booking.Messages.IncompatibleInternetExplorerSettings));
                messageBuilder.AppendLine();
                foreach (var feature in unsupportedFeatures)
                {
                    var featureControl = feature.FeatureControl;
                    // Each offending feature gets its own line giving its name, its current value
                    // and, in parentheses, the value it must have.
                    messageBuilder.AppendLine(string.Format("{0} = {1} ({2} {3})", featureControl.Name, featureControl.Value,
                                                            Localizer.Localize(Booking.Messages.MustBe.Uncapitalized()), feature.SupportedValue));
                }
                messageBuilder.AppendLine();
                messageBuilder.AppendLine(Localizer.Localize(Booking.Messages.PleaseContactYourSystemAdministratorToResolveTheIssue));
            }
            _incompatibleInternetExplorerSettingsDisplayMessage = messageBuilder.ToString();
        }


        /// <summary>
        /// Values are copied here so that later state decisions do not read the appointment again.
        /// </summary>
        public AppointmentStateFactory(OutlookAppointmentItem appointment,
            ITallerelHttpSession session, IApplicationService service)
        {
            context = appointment.OutlookContext;
            Id = appointment.GetAppointmentId();

            IsRecurring = appointment.IsRecurring;
            Snapshot = AppointmentStateSnapshot.TakeSnapshot(appointment);

            // These defaults hold for non-recurring items; only recurring items open their
            // recurrence pattern, which the using block disposes right after reading NoEndDate.
            IsInfiniteRecurrence = false;
            recurrenceState = RecurrenceState.ApptNotRecurring;

            if (IsRecurring)
            {
                recurrenceState = appointment.RecurrenceState;
                using (var recurrencePattern = appointment.GetRecurrencePattern())
                {
                    IsInfiniteRecurrence = recurrencePattern.NoEndDate;
                }
            }

            IsMeetingInvitation = appointment.IsInvitation;
            Location = appointment.Location;
			
			this.session = session;
			this.service = service;

            appointmentOwnerDistinguishedName = appointment.ItemOwnerAddress;
            hasOutlookModifyPermission = appointment.HasModifyPermission;
            isNew = appointment.IsNew;
        }



        /// <summary>
        /// Polls every 100 ms on the calling thread until the processor finishes, with no timeout,
        /// so that the state is determined from the appointment after processing.
        /// </summary>
        public AppointmentState GetInitialState(IProcessor processor)
        {
            if (processor.IsProcessing)
            {
                while (processor.IsProcessing)
                { Thread.Sleep(100); }
            }
            return GetInitialState();
        }



        /// <summary>
        /// Order matters: authorization failures win over everything, then items unknown to the
        /// server become non-Tallerel states, and only then is the deleted-occurrence case checked.
        /// </summary>
        private AppointmentState GetInitialState() 
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_302, "Determining initial appointment state..");
            var displayMessage = GetDisplayMessageIfUnauthorized(out bool authenticationNeeded); 
            if (displayMessage != "")
            {
                return new DisabledAppointmentState(displayMessage) { NeedsAuthentication = authenticationNeeded };
            }

            if (!IsAttachedToTallerel())
            {
                return CreateNonTallerelAppointmentState();
            }

            // A deleted occurrence counts as attached in IsAttachedToTallerel, so it reaches this
            // point; it is disabled unless the item is a recurrence exception, in which case it
            // proceeds and GetMeetingDescription builds a local description.
            if (GetTallerelAppointmentStatus().ResponseCode == OutlookResponseCode.DeletedOccurrence && recurrenceState != RecurrenceState.ApptException)
            {
                return new DisabledAppointmentState(Localizer.Localize(Booking.Messages.UnableToFindOccurrence));
            }
            return CreateTallerelAppointmentState();
        }




        private AppointmentState CreateTallerelAppointmentState()
        {
            var meetingDescription = GetMeetingDescription();
            if (IsRecurring)
            {
                return new RecurringTallerelAppointmentState(meetingDescription, Snapshot, CreateRecurrenceInfo());
            }
            return new NonRecurringTallerelAppointmentState(meetingDescription, Snapshot);
            
        }




        private AppointmentState CreateNonTallerelAppointmentState() 
        {
            if (IsRecurring)
            {
                return new RecurringNonTallerelAppointmentState(Snapshot, CreateRecurrenceInfo());
            }
            return new NonRecurringNonTallerelAppointmentState(Snapshot);
        }

        /// <summary>
        /// A new item gets ApptNotRecurring even when IsRecurring is true, and the infinite flag is
        /// only carried for saved items.
        /// </summary>
        private RecurrenceInfo CreateRecurrenceInfo()
        {
            var recurrenceInfo = new RecurrenceInfo { State = RecurrenceState.ApptNotRecurring };
            if (IsRecurring && !isNew)
            {
                recurrenceInfo = new RecurrenceInfo { State = recurrenceState, Infinite = IsInfiniteRecurrence };
            }
            return recurrenceInfo;
        }



        /// <summary>
        /// The else-if chain stops at the first failing check, so later server calls such as the
        /// owner lookups and the status request happen only when every earlier check passed.
        /// authenticationNeeded can become true only in the not-logged-in branch.
        /// </summary>
        private string GetDisplayMessageIfUnauthorized(out bool authenticationNeeded)
        {
            // Cleared first so that session.Result afterwards reflects only the requests made by
            // these checks.
            session.ClearLastResult();
            authenticationNeeded = false;    
            var displayMessage = "";

            if (!hasOutlookModifyPermission)
            {
                displayMessage = Localizer.Localize(Booking.Messages.LackOutlookModifyPermission);
            }
            else if (!IsPrincipalUserConnectedToServer())
            {
                displayMessage = Localizer.Localize(Booking.Messages.CouldNotConnectToServer);
            }
            else if (IsAddInSuspended())
            {
                displayMessage = Localizer.Localize(Booking.Messages.AddInSuspended) + " " + GetAddInSuspensionReason();
            }
            else if (!IsPrincipalUserLoggedIn())
            {

                // Windows authentication mode never asks for credentials, so only other modes flag
                // that a login is needed.
                authenticationNeeded = context.GetAuthenticationMode() != AuthenticationMode.Windows;
                displayMessage = Localizer.Localize(Booking.Messages.PrincipalNotLoggedIn);
            }
            else if (!IsAppointmentOwnerTallerelUser())
            {
                displayMessage = Localizer.Localize(Booking.Messages.AppointmentOwnerNotTallerelUser);
            }
            else if (!IsPrincipalUserSecretaryForAppointmentOwner())
            {
                displayMessage = Localizer.Localize(Booking.Messages.PrincipalNotSecretaryForAppointmentOwner);
            }
            else if (IsMeetingInvitation)
            {
                displayMessage = Localizer.Localize(Booking.Messages.AppointmentIsMeetingInvitation); 
            }
            else if (!context.GetServerDefinedConfiguration().AllowExchangeOfflineMode && !context.ExchangeConnectionMode.IsExchangeServerOnline())
            {
                displayMessage = Localizer.Localize(Booking.Messages.OutlookNotConnectedToExchange); 
            }
            else if (!GetTallerelAppointmentStatus().IsValid)
            {
                displayMessage = Localizer.Localize(Booking.Messages.ServerRespondedWithAnError);
                // This second call returns the cached status, so logging the response code sends
                // no extra request.
                Log.Error(UncategorizedLogEvents.Uncategorized_602, string.Format("Server responded with an error code while asking for appointment status for appointment with id: {0}. Error code: {1}", Id, GetTallerelAppointmentStatus().ResponseCode));
            }
			else if (!string.IsNullOrEmpty(_incompatibleInternetExplorerSettingsDisplayMessage))
            {
                displayMessage = _incompatibleInternetExplorerSettingsDisplayMessage;
            }

            // This is a fallback for when no check produced a message but one of the requests
            // recorded an error; its exception message becomes the display message.
            if (string.IsNullOrEmpty(displayMessage) && session.Result != null && session.Result.HasError)
            {
                displayMessage = session.Result.Exception.Message;
                Log.Error(UncategorizedLogEvents.Uncategorized_603, string.Format("An unexpected error occurred while contacting server for appointment with id: {0}. Error message: {1}",
                                                                     Id, session.Result.Exception.Message), session.Result.Exception);
            }
            return displayMessage;
        }

        private bool IsPrincipalUserConnectedToServer()
        {
            // Connect is attempted only when not already connected, because the || short-circuits.
            return service.IsConnected || service.Connect();
        }

        private bool IsAddInSuspended()
        {
            return context.GetAddInSuspension().IsSuspended;
        }

        private string GetAddInSuspensionReason()
        {
            return context.GetAddInSuspension().SuspensionReason;
        }

        private bool IsPrincipalUserLoggedIn()
        {
            return service.IsAuthenticated;
        }

        private bool IsAppointmentOwnerTallerelUser()
        {
            // An empty owner address fails without calling the service; otherwise the owner counts
            // as a user only when the looked-up id is above 0.
            return !string.IsNullOrEmpty(appointmentOwnerDistinguishedName) && service.GetUserIdByDistinguishedName(appointmentOwnerDistinguishedName) > 0;
        }

        private bool IsPrincipalUserSecretaryForAppointmentOwner()
        {
            return !string.IsNullOrEmpty(appointmentOwnerDistinguishedName) && service.IsPrincipalSecretaryForUserWithDistinguishedName(appointmentOwnerDistinguishedName);
        }

        /// <summary>
        /// Lazily fetched and stored in appointmentStatus, so GetDisplayMessageIfUnauthorized,
        /// GetInitialState, IsAttachedToTallerel and GetMeetingDescription share one server request
        /// as long as it returns non-null.
        /// </summary>
        private TallerelAppointmentStatus GetTallerelAppointmentStatus()
        {
            if (appointmentStatus == null)
            {
                appointmentStatus = service.GetTallerelAppointmentStatus(Id);
            }
            return appointmentStatus;
        }

        private MeetingDescription GetMeetingDescription()
        {
            // The server has no meeting for a deleted occurrence, so the description is built from
            // the snapshot, with empty booking and participant lists and the location taken from
            // the Outlook location text.
            if (GetTallerelAppointmentStatus().ResponseCode == OutlookResponseCode.DeletedOccurrence)
            {
                return new MeetingDescription
                    {
                        Subject = Snapshot.Subject,
                        MeetingPeriod = Snapshot.AppointmentPeriod,
                        OutlookEntryId = Id.GlobalAppointmentId,
                        IsPrivate = Snapshot.IsPrivate,
                        BookingInfo = new List<BookingDescription>(),
                        OutlookParticipants = new List<Descriptors.ParticipantDescriptor>(),
                        Location = ParseLocation(Location),
                    };
            }
            return service.GetMeetingDescriptionByAppointmentId(Id);
        }

        /// <summary>
        /// Returns the text between the first '[' and the next ']'. For "Room [B12] east", '[' is
        /// at 5, so start is 6, ']' is at 9, and Substring(6, 3) gives "B12". With no '[', IndexOf
        /// returns -1 and start becomes 0, which gives an empty result, as does a missing ']'.
        /// </summary>
        private static string ParseLocation(string currentOutlookLocation)
        {
            var startOfBracketIndex = currentOutlookLocation.IndexOf('[') + 1;
            if (startOfBracketIndex == 0) { return string.Empty; }
            var endOfBracketIndex = currentOutlookLocation.IndexOf(']', startOfBracketIndex);
            if (endOfBracketIndex == -1) { return string.Empty; }

            return currentOutlookLocation.Substring(startOfBracketIndex, (endOfBracketIndex - startOfBracketIndex));
        }


        private bool IsAttachedToTallerel()
        {
            var status = GetTallerelAppointmentStatus();
            // An appointment counts as known to the server if it has a meeting id or the server
            // reports it as a deleted occurrence.
            return status.MeetingId.HasValue || Equals(status.ResponseCode, OutlookResponseCode.DeletedOccurrence);
        }
    }
}
