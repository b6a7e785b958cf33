/*
 * Tests the recurrence code with series that Descriptor builds in UTC, each starting at 09:30 and
 * lasting 45 minutes. Parse expands a series through OutlookRecurrencePatternParser into
 * "start/end" strings. IsOccurrence is checked against days built by At at the same 09:30. The
 * last test checks that an exception of a series without participants counts as having exceptional
 * participants.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using QuabeLio.Descriptors;
using SyreTor.Outlook;
using Tallerel.Interchange;
using Xunit;

namespace QuabeLio.Tests
{
    public class OutlookRecurrencePatternParserTests
    {
        [Fact]
        public void OccurrencesFollowThePattern()
        {
            // Every second week on Monday and Thursday, 4 times, starting on a Monday. This gives
            // that week's Monday and Thursday, then the same two days two weeks later.
            var everyOtherWeek = Parse(RecurrenceType.RecursWeekly, DaysOfWeek.Monday | DaysOfWeek.Thursday, 2, 0, 4);
            Assert.Equal(new[] { "2025-03-03T09:30:00/10:15", "2025-03-06T09:30:00/10:15", "2025-03-17T09:30:00/10:15", "2025-03-20T09:30:00/10:15" },
                everyOtherWeek);

            // Instance 5 with all five weekdays means the last weekday of each month, taken for 3
            // months.
            var lastWeekday = Parse(RecurrenceType.RecursMonthNth, DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday, 1, 5, 3);
            Assert.Equal(new[] { "2025-03-31T09:30:00/10:15", "2025-04-30T09:30:00/10:15", "2025-05-30T09:30:00/10:15" }, lastWeekday);

            // A yearly interval is counted in months.
            var firstMondayOfMarch = Parse(RecurrenceType.RecursYearNth, DaysOfWeek.Monday, 12, 1, 2, 3);
            Assert.Equal(new[] { "2025-03-03T09:30:00/10:15", "2026-03-02T09:30:00/10:15" }, firstMondayOfMarch);
        }

        [Fact]
        public void AnOccurrenceIsMatchedOnTheLastWeekendDayInWeeksFromSundayAndEveryYear()
        {
            // In January 2026 Sunday the 25th is followed by Saturday the 31st, the last weekend day.
            var lastWeekendDay = Descriptor(RecurrenceType.RecursMonthNth, DaysOfWeek.Saturday | DaysOfWeek.Sunday, 1, 5, 0, new DateTime(2026, 1, 3));
            Assert.False(lastWeekendDay.IsOccurrence(At(2026, 1, 25)));
            Assert.True(lastWeekendDay.IsOccurrence(At(2026, 1, 31)));

            var firstMondayOfMarch = Descriptor(RecurrenceType.RecursYearNth, DaysOfWeek.Monday, 12, 1, 0, new DateTime(2026, 3, 2), 3);
            // A series that started on the first Monday of March must also match the first Monday
            // of March a year later.
            Assert.True(firstMondayOfMarch.IsOccurrence(At(2027, 3, 1)));

            // Every other week on Sunday and Monday, where weeks start on Sunday.
            var culture = Thread.CurrentThread.CurrentCulture;
            // en-US makes Sunday the first day of the week. The previous culture is put back in
            // finally, so later tests on this thread are not affected.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
            try
            {
                var everyOtherWeek = Descriptor(RecurrenceType.RecursWeekly, DaysOfWeek.Sunday | DaysOfWeek.Monday, 2, 0, 0, new DateTime(2026, 3, 1));
                // Counting from the starting Sunday, the Monday right after falls in the same
                // week, so it matches, while the Monday a week later falls in a skipped week.
                Assert.True(everyOtherWeek.IsOccurrence(At(2026, 3, 2)));
                Assert.False(everyOtherWeek.IsOccurrence(At(2026, 3, 9)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnExceptionOfASeriesWithoutParticipantsHasExceptionalOnes()
        {
            var start = At(2025, 3, 4);
            // A daily series of 3 with no participants has one exception, at its second
            // occurrence, that has one participant.
            var recurrence = Descriptor(RecurrenceType.RecursDaily, DaysOfWeek.None, 1, 0, 3, new DateTime(2025, 3, 3));
            recurrence.Exceptions = new[] { new AppointmentOccurrenceDescriptor { OriginalStartTime = start, Participants = new[] { new ParticipantDescriptor { SmtpAddress = "ben.ortiz@example.test" } } } };
            // The id's OriginalOccurrenceStartTime equals the exception's OriginalStartTime, which
            // lets HasExceptionalParticipants find that exception.
            var occurrence = new AppointmentDescriptor
            {
                Id = new AppointmentId { OriginalOccurrenceStartTime = start },
                Definition = new AppointmentDefinition { Period = new DateTimeRangeWithZone(start.LocalTime, start.LocalTime.AddMinutes(45), TimeZoneInfo.Utc) },
                Recurrence = recurrence,
                IsOccurrence = true
            };
            Assert.True(occurrence.HasExceptionalParticipants());
        }

        private static DateTimeWithZone At(int year, int month, int day)
        {
            // At uses 09:30 UTC, the same time of day that Descriptor gives the series, so the
            // dates line up with the occurrences.
            return new DateTimeWithZone(new DateTime(year, month, day, 9, 30, 0), TimeZoneInfo.Utc);
        }

        private static RecurrenceDescriptor Descriptor(RecurrenceType type, DaysOfWeek days, int interval, int instance, int count, DateTime firstDay, int monthOfYear = 0)
        {
            // AddHours(9.5) gives 09:30 on the first day, while PatternStartDate stays at midnight
            // of that day. A count of 0 makes the series infinite.
            var start = new DateTimeWithZone(firstDay.AddHours(9.5), TimeZoneInfo.Utc);
            return new RecurrenceDescriptor
            {
                RecurrenceType = type,
                DayOfWeekMask = days,
                Interval = interval,
                Instance = instance,
                MonthOfYear = monthOfYear,
                NumberOfOccurrences = count,
                IsInfiniteRecurrence = count == 0,
                Duration = 45,
                PatternStartDate = new DateTimeWithZone(firstDay, TimeZoneInfo.Utc),
                StartTime = start
            };
        }

        private static string[] Parse(RecurrenceType type, DaysOfWeek days, int interval, int instance, int count, int monthOfYear = 0)
        {
            // Start is written in the sortable "s" format, but End only as HH:mm, so the end's
            // date is not checked. 09:30 plus 45 minutes gives 10:15.
            return new OutlookRecurrencePatternParser().ParseRecurrence(Descriptor(type, days, interval, instance, count, new DateTime(2025, 3, 3), monthOfYear))
                .Select(r => r.Start.ToString("s") + "/" + r.End.ToString("HH:mm")).ToArray();
        }
    }
}
