/*
 * Converts Outlook appointment items into descriptor objects for other parts of the program.
 * ToFullDescriptor assembles an AppointmentDescriptor from four parts: an identifier, a definition
 * that is read from the series master for occurrences, an optional recurrence description, and an
 * owner, and it logs how long each stage took. The recurrence path reads the pattern and turns
 * each Outlook exception into an occurrence descriptor, rebuilding the period for deleted ones. It
 * then merges in the current occurrence and sorts the result by original start. Participants come
 * from the static ParticipantResolver factory when free/busy resolution is requested, otherwise
 * from the item's attendees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tallerel;
using QuabeLio.Descriptors;
using QuabeLio.Mapi;

namespace QuabeLio
{
    /// <summary>
    /// Event args for appointment item events.
    /// </summary>
    public class AppointmentItemEventArgs : System.EventArgs
    {
        /// <summary>
        /// Set only in the constructor and readonly, so the Guid that handlers read cannot change
        /// after the args are created.
        /// </summary>
        private readonly System.Guid _guid;

        public System.Guid AppointmentGuid {
            get {
                return this._guid;
            }
        }

        public AppointmentItemEventArgs(System.Guid appointmentId) {
            _guid = appointmentId;
        }

    }

    /// <summary>
    /// Event args for appointment item events that can be canceled.
    /// </summary>
    public class CancelableAppointmentItemEventArgs : System.ComponentModel.CancelEventArgs
    {
        /// <summary>
        /// Cancel is inherited from CancelEventArgs and starts as false; handlers may set it, and
        /// only the Guid is added here.
        /// </summary>
        private readonly System.Guid _guid;

        public System.Guid AppointmentGuid {
            get {
                return this._guid;
            }
        }

        public CancelableAppointmentItemEventArgs(System.Guid appointmentId) {
            _guid = appointmentId;
        }
    }

    /// <summary>
    /// Extension methods whose only shared state is the ParticipantResolver factory and the
    /// UnitTestMode flag, both static and settable from outside.
    /// </summary>
    public static class Extensions
    {

        /// <summary>
        /// Must be set before any call that resolves free/busy participants; it is invoked without
        /// a null check.
        /// </summary>
        static public System.Func<IParticipantResolver> ParticipantResolver {
            get;
            set;
        }

        /// <summary>
        /// Default overload: recurrence is included and free/busy is excluded, so participant lists
        /// are copied from Attendees.
        /// </summary>
        public static AppointmentDescriptor ToFullDescriptor(this OutlookAppointmentItem item) {
            return ToFullDescriptor(item, RecurrenceResolution.IncludeRecurrence, ParticipantResolution.ExcludeFreeBusy);
        }

        /// <summary>
        /// Always includes recurrence; the three-argument overload has no access modifier and so is
        /// private to this class.
        /// </summary>
        public static AppointmentDescriptor ToFullDescriptor(this OutlookAppointmentItem item, ParticipantResolution participantResolution) {
            return ToFullDescriptor(item, RecurrenceResolution.IncludeRecurrence, participantResolution);
        }

        public static bool UnitTestMode = false;

        /// <summary>
        /// The definition comes from the series master for occurrences and exceptions, while Id and
        /// IsOccurrence still describe the item itself.
        /// </summary>
        static AppointmentDescriptor ToFullDescriptor(this OutlookAppointmentItem item, RecurrenceResolution recurrenceResolution, ParticipantResolution participantResolution) {
            // Times the whole build, including definition, recurrence and owner lookup, and
            // reports it as SyncTime in milliseconds.
            var sw = Stopwatch.StartNew();
            // Definition is built before Recurrence, and either step may call ParticipantResolver
            // when IncludeFreeBusy is requested.
            var appointmentDescriptor = new AppointmentDescriptor
            {
                Id = GetAppointmentId(item),
                ParentEntryId = item.ParentEntryId,
                Definition = CreateAppointmentDefinition(item, recurrenceResolution, participantResolution),
            };
            // With ExcludeRecurrence this stays null; CreateRecurrenceDescription also returns
            // null for non-recurring items, so consumers see null in both cases.
            appointmentDescriptor.Recurrence = recurrenceResolution == RecurrenceResolution.IncludeRecurrence ? CreateRecurrenceDescription(item, participantResolution) : null;
            // Both plain occurrences and modified exceptions count; a series master or a single
            // appointment yields false.
            appointmentDescriptor.IsOccurrence = item.RecurrenceState == RecurrenceState.ApptOccurrence || item.RecurrenceState == RecurrenceState.ApptException;
            // True only for meetings the user received, including ones received and later
            // canceled; meetings the user organized yield false.
            appointmentDescriptor.IsMeetingInvitation = item.MeetingStatus == MeetingStatus.MeetingReceived || item.MeetingStatus == MeetingStatus.MeetingReceivedAndCanceled;
            // Participants is never set above, so the owner comes from GetAppointmentOwner unless
            // a participant list is already present.
            appointmentDescriptor.Owner = (appointmentDescriptor.Participants ?? new ParticipantDescriptor[] { }).FirstOrDefault(x => item.ItemOwnerAddress.Equals(x.ExchangeAddress, System.StringComparison.OrdinalIgnoreCase))
                                          ?? item.GetAppointmentOwner(participantResolution == ParticipantResolution.IncludeFreeBusy);

            sw.Stop();
            // The payload rebuilds the Id through GetAppointmentId, and Start and End use the "s"
            // sortable format, which carries no offset.
            Log.Info(OutlookServiceLogEvents.AppointmentDescriptorCreated, "Appointment Descriptor Created", new
            {
                AppointmentSubject = item.ToString(),
                SyncTime = sw.ElapsedMilliseconds,
                Start = item.Start.ToString("s"),
                End = item.End.ToString("s"),
                AppointmentId = GetAppointmentId(item).ToString()
            });

            return appointmentDescriptor;
        }

        /// <summary>
        /// Copies four identifying properties with no validation and returns a new object on each
        /// call.
        /// </summary>
        public static AppointmentId GetAppointmentId(this OutlookAppointmentItem item) {
            return new AppointmentId
            {
                ApplicationGuid = item.ApplicationGuid,
                EntryId = item.EntryID,
                GlobalAppointmentId = item.GlobalAppointmentID,
                OriginalOccurrenceStartTime = item.OriginalOccurenceStartTime
            };
        }

        /// <summary>
        /// Reads sequence number, subject, period, visibility and participants from a single source
        /// item chosen below.
        /// </summary>
        static AppointmentDefinition CreateAppointmentDefinition(OutlookAppointmentItem item, RecurrenceResolution recurrenceResolution, ParticipantResolution participantResolution) {

            var timer = Stopwatch.StartNew();
            OutlookAppointmentItem source = item;
            // With recurrence included, an occurrence's definition is read from its series master
            // through Parent.
            if (recurrenceResolution == RecurrenceResolution.IncludeRecurrence) {
                if (item.RecurrenceState == RecurrenceState.ApptOccurrence || item.RecurrenceState == RecurrenceState.ApptException) {
                    // The cast raises InvalidCastException if Parent is not an
                    // OutlookAppointmentItem.
                    source = (OutlookAppointmentItem)item.Parent;
                }
            }

            var includeFreeBusyParticipants = participantResolution == ParticipantResolution.IncludeFreeBusy;

            // Occurrences and exceptions never resolve free/busy participants here;
            // CreateRecurrenceDescription resolves them for the single occurrence instead.
            if (item.RecurrenceState == RecurrenceState.ApptOccurrence || item.RecurrenceState == RecurrenceState.ApptException) {
                includeFreeBusyParticipants = false;
            }


            // The period is built in the local time zone, and with free/busy the resolver receives
            // source, which is the master, not the occurrence.
            var appointmentDefinition = new AppointmentDefinition()
            {
                SequenceNumber = source.SequenceNumber,
                Subject = source.Subject,
                Period = new DateTimeRangeWithZone(source.Start, source.End, System.TimeZoneInfoHelper.Local),
                IsPublic = source.IsPublic,
                Participants = includeFreeBusyParticipants ? ParticipantResolver().GetAppointmentParticipants(source, true).ToArray() : source.Attendees.ToArray()
            };

            timer.Stop();
            // Logs only the definition's own build time, separate from the descriptor total.
            Log.Info(OutlookAddInLogEvents.AppointmentDefinitionCreated, "Appointment definition created", new { SyncTime = timer.ElapsedMilliseconds });
            return appointmentDefinition;
        }

        static QuabeLio.Descriptors.RecurrenceDescriptor CreateRecurrenceDescription(OutlookAppointmentItem item, ParticipantResolution participantResolution) {
            // Returns before the timer starts, so nothing is logged for non-recurring items.
            if (!item.IsRecurring)
                return null;

            var timer = Stopwatch.StartNew();

            // The pattern and its exception collection are disposed when done, so both are read
            // inside the using blocks.
            using (var pattern = item.GetRecurrencePattern()) {
                // Copies pattern fields one to one, except that NoEndDate becomes
                // IsInfiniteRecurrence and Occurrences becomes NumberOfOccurrences.
                var descriptor = new QuabeLio.Descriptors.RecurrenceDescriptor
                {
                    DayOfMonth = pattern.DayOfMonth,
                    DayOfWeekMask = pattern.DayOfWeekMask,
                    Duration = pattern.Duration,
                    EndTime = pattern.EndTime,
                    Instance = pattern.Instance,
                    Interval = pattern.Interval,
                    IsInfiniteRecurrence = pattern.NoEndDate,
                    MonthOfYear = pattern.MonthOfYear,
                    NumberOfOccurrences = pattern.Occurrences,
                    PatternEndDate = pattern.PatternEndDate,
                    PatternStartDate = pattern.PatternStartDate,
                    RecurrenceType = pattern.RecurrenceType,
                    Regenerate = pattern.Regenerate,
                    StartTime = pattern.StartTime
                };

                // Holds one descriptor per Outlook exception, deleted ones included, before the
                // current item is merged in.
                var exceptions = new List<AppointmentOccurrenceDescriptor>();
                using (var outlookExceptions = pattern.Exceptions)
                    foreach (var exception in outlookExceptions) {
                        exceptions.Add(CreateDescriptorForOccurenceException(exception, pattern));
                    }

                //If the current OutlookItem is an occurrence, make sure the occurrence is added to the recurrence

                if (item.RecurrenceState == RecurrenceState.ApptOccurrence) {
                    // Only a plain occurrence is merged here, because an exception is already
                    // listed from pattern.Exceptions. The entry built from the live item replaces
                    // a match or is appended. For example, two listed exceptions plus a
                    // non-matching occurrence gives three entries.
                    var exceptionDescriptor = CreateOccurrenceExceptionDescriptor(item);
                    // Matches on original start time, which compares the non-nullable value with
                    // the item's nullable one.
                    int index = exceptions.FindIndex(x => x.OriginalStartTime == item.OriginalOccurenceStartTime);
                    if (index >= 0) {
                        exceptions[index] = exceptionDescriptor;
                    }
                    else {
                        exceptions.Add(exceptionDescriptor);
                    }
                }

                if (participantResolution == ParticipantResolution.IncludeFreeBusy) {
                    //If the current OutlookItem is an occurrence, make sure the individual participants are resolved for this occurrence

                    if (item.RecurrenceState == RecurrenceState.ApptOccurrence || item.RecurrenceState == RecurrenceState.ApptException) {
                        // Single throws when no exception, or more than one, has this original
                        // start; for an occurrence the step above guarantees one entry.
                        var myOccurrenceException = exceptions.Single(x => x.OriginalStartTime == item.OriginalOccurenceStartTime);
                        // Calls the resolver with the occurrence itself rather than the master,
                        // and the result replaces the attendee list copied into that entry.
                        myOccurrenceException.Participants = ParticipantResolver().GetAppointmentParticipants(item, true).ToArray();
                    }
                }

                // Exceptions are sent sorted by original start time.
                descriptor.Exceptions = exceptions.OrderBy(excep => excep.OriginalStartTime).ToArray();

                timer.Stop();
                // Logs recurrence build time, which includes any participant resolution done
                // above.
                Log.Info(OutlookAddInLogEvents.RecurrenceDescriptionCreated, "Finished creating recurrence description", new { SyncTime = timer.ElapsedMilliseconds });

                return descriptor;
            }
        }

        static AppointmentOccurrenceDescriptor CreateDescriptorForOccurenceException(OutlookOccurrenceException exception, OutlookRecurrencePattern recurrencePattern) {
            // A deleted exception is rebuilt from the pattern; any other is described from its own
            // appointment item.
            if (exception.Deleted) {
                return CreateDescriptorForDeletedOccurrence(exception, recurrencePattern);
            }

            return CreateOccurrenceExceptionDescriptor(exception.AppointmentItem);
        }


        static AppointmentOccurrenceDescriptor CreateOccurrenceExceptionDescriptor(OutlookAppointmentItem appointmentItem) {
            // A cancelled occurrence is marked deleted but keeps its actual period; subject,
            // sequence number and participants are left unset.
            if (appointmentItem.IsCancelled) {
                return new AppointmentOccurrenceDescriptor
                {
                    IsDeleted = true,
                    IsException = true,
                    Period = new DateTimeRangeWithZone(appointmentItem.Start, appointmentItem.End, System.TimeZoneInfoHelper.Local),
                    OriginalStartTime = appointmentItem.OriginalOccurenceStartTime.Value
                };
            }

            // Non-cancelled exceptions carry their own subject, visibility, sequence number and a
            // copy of their attendees.
            return new AppointmentOccurrenceDescriptor
            {
                IsDeleted = false,
                IsException = true,
                SequenceNumber = appointmentItem.SequenceNumber,
                OriginalStartTime = appointmentItem.OriginalOccurenceStartTime.Value,
                Period = new DateTimeRangeWithZone(appointmentItem.Start, appointmentItem.End, System.TimeZoneInfoHelper.Local),
                Subject = appointmentItem.Subject,
                IsPublic = appointmentItem.IsPublic,
                Participants = appointmentItem.Attendees.ToArray()
            };
        }

        static AppointmentOccurrenceDescriptor CreateDescriptorForDeletedOccurrence(OutlookOccurrenceException exception, OutlookRecurrencePattern recurrencePattern) {
            // A deleted occurrence has no item, so its period is rebuilt from the original date,
            // the pattern's start time and Duration in minutes.
            var exceptionStart = CombineDateAndTime(new DateTimeWithZone(exception.OriginalDate, recurrencePattern.PatternStartDate.TimeZone), recurrencePattern.StartTime.LocalTime.TimeOfDay);
            // For example, a pattern start time of 09:30 and a Duration of 45 give a period from
            // 09:30 to 10:15 on the original date.
            var exceptionStop = exceptionStart.AddMinutes(recurrencePattern.Duration);

            var dtExceptionPeriod = new DateTimeRangeWithZone(exceptionStart, exceptionStop);

            // OriginalStartTime uses the rebuilt start, so it can be matched against the original
            // slot by start time.
            return new AppointmentOccurrenceDescriptor
            {
                IsDeleted = true,
                IsException = true,
                Period = dtExceptionPeriod,
                OriginalStartTime = exceptionStart
            };
        }

        static System.DateTimeWithZone CombineDateAndTime(System.DateTimeWithZone date, System.TimeSpan time) {
            // Adds the time of day to the value returned by GetDate for the given date and time
            // zone.
            return date.GetDate().Add(time);
        }



        /// <summary>
        /// Wraps the pattern in a new RecurrencePatternSnapshot through its constructor on every
        /// call.
        /// </summary>
        public static RecurrencePatternSnapshot TakeSnapshot(this OutlookRecurrencePattern recurrencePattern) {
            return new RecurrencePatternSnapshot(recurrencePattern);
        }

        public static IList<ParticipantDescriptor> GetParticipants(this OutlookAppointmentItem appointmentItem) {
            // Resolves with false, unlike the true passed in the free/busy paths, and needs
            // ParticipantResolver to be set.
            return ParticipantResolver().GetAppointmentParticipants(appointmentItem, false);
        }



        public static AppointmentItemAccessRights GetAppointmentItemAccessRights(this OutlookAppointmentItem item) {
            try {
                // Any failure to read or convert the access property yields NONE rather than an
                // exception.
                var accessRights = item.GetMapiProperty<long>(PropTag.PR_ACCESS);
                // PR_ACCESS is read as a long; Enum.ToObject does not validate, so unnamed bit
                // combinations still convert.
                return (AppointmentItemAccessRights)System.Enum.ToObject(typeof(AppointmentItemAccessRights), accessRights);
            }
            catch (System.Exception) {
                // Any exception while reading or converting, whatever its type, yields NONE, so
                // callers cannot tell a failure from having no access.
                return AppointmentItemAccessRights.NONE;
            }
        }

    }



}
