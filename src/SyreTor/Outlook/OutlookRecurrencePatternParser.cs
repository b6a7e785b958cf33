/*
 * Turns an Outlook-style RecurrenceDescriptor into the engine's Recurrence and expands recurring
 * AppointmentDescriptors into their occurrences. ParseRecurrence builds a one-occurrence template
 * from the pattern's start date, start time and duration. It picks a concrete RecurrencePattern
 * through CreatePatternFrom and bounds the series by an end date, an occurrence count or a
 * far-future date. GetOccurrences runs that parser, maps each generated range to an occurrence
 * descriptor and swaps in stored exceptions by their original start time. The other extensions
 * compare occurrence exceptions with the series definition and translate DaysOfWeek masks into
 * single days or day kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeLio.Descriptors;
using SyreTor.Models.Recurrency;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Outlook
{
    public class OutlookRecurrencePatternParser
    {
        public Recurrence ParseRecurrence(RecurrenceDescriptor pattern)
        {
            // With infinite recurrence disallowed, an infinite pattern skips both branches below
            // and is bounded by its NumberOfOccurrences.
            return ParseRecurrence(pattern, false);
        }

        public Recurrence ParseRecurrence(RecurrenceDescriptor pattern, bool allowInfiteRecurrence)
        {
            var recurrencePattern = CreatePatternFrom(pattern);
            // The template starts on the date of PatternStartDate at the local time of day of
            // StartTime; with a 09:30 start and a Duration of 45 the template spans 09:30 to 10:15
            // on that date.
            var patternOccurrenceTime = pattern.PatternStartDate.GetDate().Add(pattern.StartTime.LocalTime.TimeOfDay);
            var localEnd = patternOccurrenceTime.AddMinutes(pattern.Duration);

            var occurenceTemplate = new OccurenceTemplate(new DateTimeRangeWithZone(patternOccurrenceTime, localEnd).ToLocalRange());

            if (pattern.IsInfiniteRecurrence && allowInfiteRecurrence)
            {
                // DateTime.MaxValue less one day, read as UTC and moved into the start date's
                // zone; dropping a day leaves room to add a time of day without passing
                // DateTime.MaxValue.
                var patternEnd = DateTimeWithZone.FromUtc(
                    DateTime.SpecifyKind(DateTime.MaxValue.AddDays(-1), DateTimeKind.Utc), pattern.PatternStartDate.TimeZone);
                // Taking the date and adding the start time of day keeps the far end aligned with
                // the occurrence start time.
                var longEnd = patternEnd.GetDate().Add(pattern.StartTime.LocalTime.TimeOfDay);

                return new Recurrence(occurenceTemplate, recurrencePattern, longEnd.LocalTime);
            }
            // A non-positive count on a finite pattern means the series ends at PatternEndDate;
            // every other case falls through to the count-based constructor.
            if (pattern.NumberOfOccurrences <= 0 && !pattern.IsInfiniteRecurrence)
            {
                return new Recurrence(occurenceTemplate, recurrencePattern, pattern.PatternEndDate.LocalTime);
            }
            return new Recurrence(occurenceTemplate, recurrencePattern, pattern.NumberOfOccurrences);
        }

        private RecurrencePattern CreatePatternFrom(RecurrenceDescriptor pattern)
        {
            // Each supported RecurrenceType is range-checked and mapped to its pattern class; a
            // failed check throws ArgumentException with no message, and any other type throws
            // NotSupportedException naming it.
            switch (pattern.RecurrenceType)
            {
                case RecurrenceType.RecursMonthNth:
                    // Instance is cast straight to IntervalPeriod, so only 1 through 5 are
                    // accepted and IntervalPeriod's numeric values have to line up with that
                    // range.
                    if (pattern.Instance < 1 || pattern.Instance > 5)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    var instance = pattern.Instance;
                    // The mask has to name one weekday or one of the DayKind combinations;
                    // GetSelectedDay throws otherwise.
                    var monthNthDaySelect = GetSelectedDay(pattern.DayOfWeekMask);

                    return new MonthlyNthRecurrencePattern((IntervalPeriod)instance, monthNthDaySelect, pattern.Interval);

                case RecurrenceType.RecursYearNth:
                    if (pattern.Instance < 1 || pattern.Instance > 5)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.MonthOfYear < 1 || pattern.MonthOfYear > 12)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    var yearNthInstance = pattern.Instance;
                    var daySelect = GetSelectedDay(pattern.DayOfWeekMask);

                    // Interval is in months here too, as for the yearly type: 12 gives every year.
                    return new YearlyNthRecurrencePattern((IntervalPeriod)yearNthInstance, daySelect, pattern.MonthOfYear, pattern.Interval / 12);


                case RecurrenceType.RecursYearly:

                    if (pattern.MonthOfYear < 1 || pattern.MonthOfYear > 12)
                    {
                        throw new ArgumentException();
                    }
                    if (pattern.DayOfMonth < 1 || pattern.DayOfMonth > 31)
                    {
                        throw new ArgumentException();
                    }

                    // Yearly intervals arrive in months, so only positive multiples of 12 pass: 24
                    // becomes a pattern repeating every 2 years, while 18 throws.
                    if (pattern.Interval < 1 || pattern.Interval % 12 != 0)
                    {
                        throw new ArgumentException();
                    }

                    return new YearlyRecurrencePattern(pattern.MonthOfYear, pattern.DayOfMonth, pattern.Interval / 12);

                case RecurrenceType.RecursMonthly:

                    if (pattern.DayOfMonth == 0 || pattern.DayOfMonth > 31)
                    {
                        throw new ArgumentException();
                    }

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    return new MonthlyRecurrencePattern(pattern.DayOfMonth, pattern.Interval);

                case RecurrenceType.RecursWeekly:

                    // A mask of exactly Monday through Friday returns
                    // DailyWeekdayRecurrencePattern before the Interval check, so that branch
                    // neither validates nor passes on Interval.
                    if (pattern.DayOfWeekMask == (DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday))
                    {
                        return new DailyWeekdayRecurrencePattern();
                    }

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    // Other masks keep every selected day as its own flag; Tuesday|Thursday gives
                    // a selection with only those two days set, passed along with the Interval.
                    var daySelection = GetSelectedDays(pattern.DayOfWeekMask);

                    return new WeeklyRecurrencePattern(pattern.Interval, daySelection);

                case RecurrenceType.RecursDaily:

                    if (pattern.Interval < 1)
                    {
                        throw new ArgumentException();
                    }

                    return new DailyRecurrencePattern(pattern.Interval);

                default:
                    throw new NotSupportedException(pattern.RecurrenceType + " is not supported");
            }
        }

        /// <summary>
        /// Each flag is tested on its own, so any combination of days maps without error.
        /// </summary>
        private DaysOfWeekSelection GetSelectedDays(DaysOfWeek daysOfWeek)
        {
            return new DaysOfWeekSelection
            {
                MondaySelected = daysOfWeek.HasFlag(DaysOfWeek.Monday),
                TuesdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Tuesday),
                WednesdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Wednesday),
                ThursdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Thursday),
                FridaySelected = daysOfWeek.HasFlag(DaysOfWeek.Friday),
                SaturdaySelected = daysOfWeek.HasFlag(DaysOfWeek.Saturday),
                SundaySelected = daysOfWeek.HasFlag(DaysOfWeek.Sunday)
            };
        }

        private DaySelection GetSelectedDay(DaysOfWeek daysOfWeek)
        {
            try
            {
                // Tries a single weekday first: Saturday|Sunday fails here because two bits are
                // set, then ToDayKind returns DailyOnWeekend; Monday|Wednesday fails both and ends
                // in the message below.
                return new DaySelection(daysOfWeek.ToDayOfWeek());
            }
            catch (ArgumentException)
            {
                try
                {
                    return new DaySelection(daysOfWeek.ToDayKind());
                }
                catch (ArgumentException)
                {
                    throw new ArgumentException("Expected a single day or a DayKind");
                }
            }
        }
    }

    public static class Extensions
    {
        public static bool IsRecurrenceMaster(this AppointmentDescriptor descriptor)
        {
            // A series master is recurring but is not itself an occurrence.
            return descriptor.IsRecurring && !descriptor.IsOccurrence;
        }

        public static bool IsOccurrenceException(this AppointmentDescriptor descriptor)
        {
            // A null Exceptions array is read as empty, so an occurrence whose series lists no
            // exceptions is never reported as one.
            return descriptor.IsOccurrence && descriptor.Recurrence != null &&
                   (descriptor.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[] { }).Any(
                       x => x.OriginalStartTime == descriptor.Id.OriginalOccurrenceStartTime);
        }

        public static bool HasExceptionalPeriod(this AppointmentDescriptor descriptor)
        {
            // Deleted exceptions and ordinary occurrences report no changed period.
            if (!IsOccurrenceException(descriptor) || descriptor.IsDeleted) return false;

            var period = descriptor.Period.ToLocalRange();
            var originalPeriod = descriptor.Definition.Period.ToLocalRange();

            // Only the time of day of start and end is compared, not the date: an exception moved
            // to another day at the same times returns false, while a start moved from 09:00 to
            // 10:00 returns true without checking the end.
            if (period.Start.TimeOfDay.Equals(originalPeriod.Start.TimeOfDay))
                return !period.End.TimeOfDay.Equals(originalPeriod.End.TimeOfDay);

            return true;
        }

        public static bool HasExceptionalParticipants(this AppointmentDescriptor descriptor)
        {
            if (!IsOccurrenceException(descriptor) || descriptor.IsDeleted) return false;

            // Null lists count as empty on either side, and the comparison is order-sensitive
            // through AreSameParticipantsAs.
            var participants = descriptor.Participants ?? new ParticipantDescriptor[0];
            var original = descriptor.Definition.Participants ?? new ParticipantDescriptor[0];

            return !AreSameParticipantsAs(participants, original);
        }

        public static bool IsInfiniteRecurrence(this AppointmentDescriptor descriptor)
        {
            return descriptor.Recurrence != null && descriptor.Recurrence.IsInfiniteRecurrence;
        }

        public static int? GetMaxSequenceNumber(this AppointmentDescriptor descriptor)
        {
            int? definitionSequence = descriptor.Definition.SequenceNumber;

            // Exceptions are considered only for a finite recurring series; otherwise the
            // definition's number is returned as is.
            if (descriptor.IsRecurring && !descriptor.IsInfiniteRecurrence())
            {
                var exceptions = new List<AppointmentOccurrenceDescriptor>(descriptor.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[0]);
                if (exceptions.Count > 0)
                {
                    // Max over nullable ints skips nulls and yields null when all are null; for a
                    // definition of 3 and exceptions {null, 5} the result is 5.
                    int? occurrenceExceptionNum = exceptions
                        .Max(x => x.SequenceNumber);

                    if (occurrenceExceptionNum != null)
                        return definitionSequence == null
                            ? occurrenceExceptionNum
                            : Math.Max((int)occurrenceExceptionNum, (int)definitionSequence);
                }
            }

            return definitionSequence;
        }

        /// <summary>
        /// Compares SmtpAddress position by position with ordinal, case-sensitive equality, so the
        /// same addresses in another order or differing only in case count as different; null
        /// arrays equal empty ones.
        /// </summary>
        public static bool AreSameParticipantsAs(this ParticipantDescriptor[] x, ParticipantDescriptor[] y)
        {
            if (x == null) x = new ParticipantDescriptor[0];
            if (y == null) y = new ParticipantDescriptor[0];

            if (x.Length != y.Length) return false;

            for (var i = 0; i < x.Length; i++)
            {
                if (x[i].SmtpAddress != y[i].SmtpAddress) return false;
            }
            return true;
        }

        public static AppointmentOccurrenceDescriptor[] GetOccurrences(this AppointmentDescriptor parent)
        {
            // Non-recurring items and marker recurrences yield an empty array; an infinite series
            // throws because it cannot be listed in full.
            if (!parent.IsRecurring || parent.Recurrence.IsRecurrenceMarker()) return new AppointmentOccurrenceDescriptor[0];
            if (parent.Recurrence.IsInfiniteRecurrence)
                throw new InvalidOperationException("Cannot enumerate an infinite recurrence.");

            var patternParser = new OutlookRecurrencePatternParser();
            // The one-argument overload bounds the generated ranges by the descriptor's count or
            // end date.
            var recurrenceData = patternParser.ParseRecurrence(parent.Recurrence);

            // Each range becomes a descriptor carrying the definition's participants, subject and
            // visibility, tagged with the series start time's zone; ToList allows exceptions to be
            // swapped in by index.
            var occurrences = recurrenceData.Select(r => new AppointmentOccurrenceDescriptor
            {
                OriginalStartTime = new DateTimeWithZone(r.Start, parent.Recurrence.StartTime.TimeZone),
                Participants = parent.Definition.Participants,
                Period = new DateTimeRangeWithZone(r, parent.Recurrence.StartTime.TimeZone),
                Subject = parent.Definition.Subject,
                IsPublic = parent.Definition.IsPublic
            }).ToList();

            // An exception replaces the generated occurrence with the same original start; one
            // with no match is logged and left out, so the result has exactly as many entries as
            // ranges generated.
            foreach (var exception in parent.Recurrence.Exceptions ?? new AppointmentOccurrenceDescriptor[0])
            {
                var index = occurrences.FindIndex(desc => desc.OriginalStartTime == exception.OriginalStartTime);

                if (index < 0)
                {
                    Tallerel.Log.Error(
                        Tallerel.OutlookServiceLogEvents.AppointmentDescriptorIncorrectFormat,
                        "AppointmentDescriptor is not formatted correctly - Could not find index of occurrence exception.",
                        new
                        {
                            OccurrenceException = exception.OriginalStartTime.ToString(),
                            Parent = new {
                                IsPublic = parent.Definition.IsPublic,
                                Period = parent.Period.ToTimeString(),
                                SequeceNumber = parent.Definition.SequenceNumber,
                                Subject = parent.Definition.Subject,
                                UniqueIdentifier = parent.Id.ToString(),
                                IsDeleted = parent.IsDeleted,
                                IsInferred = parent.IsInferred,
                                IsMeetingInvitation = parent.IsMeetingInvitation,
                                IsOccurrence = parent.IsOccurrence,
                                IsRecurring = parent.IsRecurring,
                                DisplayName = parent.Owner.DisplayName,
                                ExchangeAddress = parent.Owner.ExchangeAddress
                            }
                        }
                    );
                }
                else
                    occurrences[index] = exception;
            }

            return occurrences.ToArray();
        }

        /// <summary>
        /// Recurrence objects which serve only as a marker (e.g. ie. an entry w/in Participant.Desc.xml) are 
        /// identifiable by having an all-zero content.
        /// </summary>
        public static bool IsRecurrenceMarker(this RecurrenceDescriptor descriptor)
        {
            // Every field has to hold its default; one set value or a non-null Exceptions array
            // makes it a real pattern that GetOccurrences expands.
            return descriptor.DayOfMonth == 0
                && descriptor.DayOfWeekMask == DaysOfWeek.None
                && descriptor.Duration == 0
                && descriptor.EndTime == default(DateTimeWithZone)
                && descriptor.Exceptions == null
                && descriptor.Instance == 0
                && descriptor.Interval == 0
                && descriptor.MonthOfYear == 0
                && descriptor.NumberOfOccurrences == 0
                && descriptor.RecurrenceType == RecurrenceType.RecursDaily
                && descriptor.Regenerate == false
                && descriptor.PatternEndDate == default(DateTimeWithZone)
                && descriptor.PatternStartDate == default(DateTimeWithZone)
                && descriptor.StartTime == default(DateTimeWithZone);
        }

        /// <summary>
        /// Returns true if the given email address is one of the invitees in the collection.
        /// </summary>
        public static bool IsInvited(this IEnumerable<ParticipantDescriptor> participants, string address)
        {
            // A null address throws, an empty one returns false without reading the participants,
            // and a match on either SmtpAddress or ExchangeAddress counts, ignoring case.
            if (address == null) throw new ArgumentNullException("address");
            if (string.IsNullOrEmpty(address)) return false;

            return participants.Any(
                x => address.Equals(x.SmtpAddress, StringComparison.OrdinalIgnoreCase) ||
                     address.Equals(x.ExchangeAddress, StringComparison.OrdinalIgnoreCase)
                );
        }

        public static DayKind ToDayKind(this DaysOfWeek daysOfWeek)
        {
            // Only these three exact masks map; Monday|Wednesday or Saturday alone throws
            // ArgumentException, which GetSelectedDay relies on to report an unusable mask.
            if (daysOfWeek == (DaysOfWeek.Saturday | DaysOfWeek.Sunday))
            {
                return DayKind.DailyOnWeekend;
            }
            if (daysOfWeek == (DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday))
            {
                return DayKind.DailyOnWeekday;
            }
            if (daysOfWeek == (DaysOfWeek.Monday |
                               DaysOfWeek.Tuesday | DaysOfWeek.Wednesday |
                               DaysOfWeek.Thursday | DaysOfWeek.Friday |
                               DaysOfWeek.Saturday | DaysOfWeek.Sunday))
            {
                return DayKind.Daily;
            }

            throw new ArgumentException("Does not represent any special DayKind");
        }

        public static DayOfWeek ToDayOfWeek(this DaysOfWeek daysOfWeek)
        {
            // Subtracting one clears the lowest set bit, so a nonzero AND means two or more days:
            // Monday|Tuesday keeps one bit and throws.
            if (((int) daysOfWeek & ((int) daysOfWeek - 1)) != 0)
            {
                throw new ArgumentException("More than a single day is selected");
            }

            // The single flag is converted by its name, so each DaysOfWeek member name has to
            // match a System.DayOfWeek name for the parse to succeed.
            return (DayOfWeek)Enum.Parse(typeof(DayOfWeek), daysOfWeek.ToString());
        }
    }
}
