using System;
using System.Linq;
using QuabeLio.Descriptors;
using SyreTor.Outlook;
using Xunit;

namespace QuabeLio.Tests
{
    public class OutlookRecurrencePatternParserTests
    {
        [Fact]
        public void OccurrencesFollowThePattern()
        {
            var everyOtherWeek = Parse(RecurrenceType.RecursWeekly, DaysOfWeek.Monday | DaysOfWeek.Thursday, 2, 0, 4);
            Assert.Equal(new[] { "2025-03-03T09:30:00/10:15", "2025-03-06T09:30:00/10:15", "2025-03-17T09:30:00/10:15", "2025-03-20T09:30:00/10:15" },
                everyOtherWeek);

            var lastWeekday = Parse(RecurrenceType.RecursMonthNth, DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday, 1, 5, 3);
            Assert.Equal(new[] { "2025-03-31T09:30:00/10:15", "2025-04-30T09:30:00/10:15", "2025-05-30T09:30:00/10:15" }, lastWeekday);
        }

        private static string[] Parse(RecurrenceType type, DaysOfWeek days, int interval, int instance, int count)
        {
            var start = new DateTimeWithZone(new DateTime(2025, 3, 3, 9, 30, 0), TimeZoneInfo.Utc);
            var descriptor = new RecurrenceDescriptor
            {
                RecurrenceType = type,
                DayOfWeekMask = days,
                Interval = interval,
                Instance = instance,
                NumberOfOccurrences = count,
                Duration = 45,
                PatternStartDate = new DateTimeWithZone(start.LocalTime.Date, TimeZoneInfo.Utc),
                StartTime = start
            };
            return new OutlookRecurrencePatternParser().ParseRecurrence(descriptor)
                .Select(r => r.Start.ToString("s") + "/" + r.End.ToString("HH:mm")).ToArray();
        }
    }
}
