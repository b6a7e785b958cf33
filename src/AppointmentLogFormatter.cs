/*
 * Builds a multi-line text description of an appointment for logging. Caller-supplied detail lines
 * come first, followed by fixed, aligned fields: kind, recurrence size, id, sequence numbers,
 * subject, organizer, period and attendees. For a recurrence master, ToString(true) also appends
 * one section for each occurrence, each made by a nested formatter. IsDeletion drops the attendee
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuabeLio.Descriptors;
using SyreTor.Outlook;

namespace QuabeLio
{
    public class AppointmentLogFormatter
    {
        /// <summary>
        /// Never null; the constructor rejects null.
        /// </summary>
        private readonly AppointmentDescriptor _appointment;
        /// <summary>
        /// Each entry is "label: value", written in insertion order before the standard fields.
        /// </summary>
        private readonly List<string> _details = new List<string>();
        /// <summary>
        /// When true, the attendee list and its footnotes are left out.
        /// </summary>
        public bool IsDeletion { get; set; }

        public AppointmentLogFormatter(AppointmentDescriptor appointment)
        {
            if (appointment == null)
            {
                throw new ArgumentNullException("appointment");
            }
            _appointment = appointment;
        }

        public void AddDetail(string label, string value)
        {
            if (label == null)
            {
                throw new ArgumentNullException("label");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Example: AddDetail("Action", "Create") stores "Action: Create".
            _details.Add(label + ": " + value);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// 14 spaces, the same width as the padded labels such as "Kind:         ", so attendee
        /// lines line up under the values.
        /// </summary>
        private static readonly string IndentString = new string(' ', 14);
        public string ToString(bool expandRecurrence)
        {
            var result = new StringBuilder();
            foreach (var detail in _details)
            {
                result.AppendLine(detail);
            }

            // Examples: a non-recurring item gives "Single"; a recurring occurrence marked as an
            // exception and deleted gives "DeletedOccurrence"; a recurring item that is not an
            // occurrence gives "RecurrenceMaster".
            var occurrenceType = _appointment.IsRecurring
                                     ? (_appointment.IsOccurrence
                                            ? (_appointment.IsOccurrenceException()
                                                   ? (_appointment.IsDeleted
                                                          ? "DeletedOccurrence"
                                                          : "ModifiedOccurrence")
                                                   : "Occurrence")
                                            : "RecurrenceMaster")
                                     : "Single";

            var occurrences = new List<AppointmentOccurrenceDescriptor>();

            result.AppendLine("Kind:         " + occurrenceType);
            if (_appointment.IsRecurrenceMaster())
            {
                // Occurrences are listed only for finite series, so for an infinite series the
                // list stays empty and expansion writes nothing.
                if (!_appointment.IsInfiniteRecurrence())
                {
                    occurrences.AddRange(_appointment.GetOccurrences());
                }

                var count = _appointment.IsInfiniteRecurrence() ? "Infinite" : occurrences.Count.ToString();
                var exceptions = _appointment.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[0];
                var numModified = exceptions.Count(x => !x.IsDeleted);
                var numDeleted = exceptions.Length - numModified;
                // Example: 10 occurrences and 3 exceptions, 1 of them deleted, gives "Size:
                // 10 (2 modified / 1 deleted)".
                result.AppendLine("Size:         " + count + " (" + numModified + " modified / " + numDeleted + " deleted)");
            }
            // Deleted items show the global appointment id; all others show the effective id.
            result.AppendLine("Id:           " + (_appointment.IsDeleted ? _appointment.Id.GlobalAppointmentId : _appointment.Id.EffectiveId));

            if (_appointment.Id.OriginalOccurrenceStartTime.HasValue)
            {
                result.AppendLine("Orig. start:  " + _appointment.Id.OriginalOccurrenceStartTime.Value.UtcTime);
            }

            result.AppendLine("Is deleted:   " + _appointment.IsDeleted);
            result.AppendLine("Seq. num:     " + _appointment.SequenceNumber);
            if (_appointment.IsRecurrenceMaster())
            {
                result.AppendLine("Max seq. num: " + _appointment.GetMaxSequenceNumber());
            }
            result.AppendLine("Subject:      " + _appointment.Subject);
            result.AppendLine("Organizer:    " + _appointment.Owner.SmtpAddress);

            var hasExceptionalPeriod = false;
            var hasExceptionalParticipants = false;
            // Deviations are checked only for live occurrence exceptions; the flags stay false in
            // every other case.
            if (_appointment.IsOccurrenceException() && !_appointment.IsDeleted)
            {
                hasExceptionalPeriod = _appointment.HasExceptionalPeriod();
                hasExceptionalParticipants = _appointment.HasExceptionalParticipants();
            }

            // Masters and deleted items have no start or end line. " (+)" marks a period that
            // differs from the pattern.
            if (!_appointment.IsRecurrenceMaster() && !_appointment.IsDeleted)
            {
                var suffix = hasExceptionalPeriod ? " (+)" : string.Empty;

                result.AppendLine("Start:        " + _appointment.Period.StartUtc.ToString("u") + suffix);
                result.AppendLine("End:          " + _appointment.Period.EndUtc.ToString("u") + suffix);
            }

            if (!IsDeletion)
            {
                var participantList = string.Empty;
                if (_appointment.Participants != null && _appointment.Participants.Length > 0)
                {
                    participantList = Environment.NewLine + IndentString +
                                      string.Join(Environment.NewLine + IndentString, _appointment.Participants
                                              .Select(x =>
                                              {
                                                  // Uses the SMTP address, then the Exchange address,
                                                  // then an empty string, followed by the response
                                                  // type and a marker if the invitation is still
                                                  // unsent.
                                                  var participant = x.SmtpAddress ?? x.ExchangeAddress ?? string.Empty;
                                                  participant += " (Response type: " + x.ResponseType + ")";
                                                  if (!x.InvitationHasBeenSent)
                                                      participant += " [Not sent yet]";
                                                  return participant;
                                              }).ToArray());
                }

                var suffix = hasExceptionalParticipants ? "(+)" : string.Empty;
                // Masters get "(*)" because the list may differ per occurrence; other items get
                // "(+)" when their attendees differ from the pattern.
                result.AppendLine(string.Format("Attendees{0}:{1}", _appointment.IsRecurrenceMaster() ? "(*)" : suffix, participantList));
                if (_appointment.IsRecurrenceMaster())
                {
                    result.AppendLine(Environment.NewLine + "(*) Note that attendees might differ on individual occurrences!");
                }
                else if (hasExceptionalPeriod || hasExceptionalParticipants)
                {
                    result.AppendLine(Environment.NewLine + "(+) Deviates from the recurrence pattern");
                }
            }

            if (_appointment.IsRecurrenceMaster() && expandRecurrence)
            {
                foreach (var occurrenceDescriptor in occurrences)
                {
                    // Each occurrence is formatted with the parameterless ToString, which does not
                    // expand, so nesting goes only one level deep.
                    var formatter = new AppointmentLogFormatter(occurrenceDescriptor.AsAppointmentDescriptor(_appointment));
                    result.AppendLine(formatter.ToString());
                }
            }

            result.AppendLine("----------------------------------");
            return result.ToString();
        }
    }
}
