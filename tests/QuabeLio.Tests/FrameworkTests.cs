/*
 * Tests exercise framework types directly: OutlookContext's private id map through reflection,
 * recurrence periods across a time-zone change, and the equality rules for participants and
 * appointment ids. TestAddIn is a minimal IOutlookAddIn with a fixed profile, the fr-FR culture,
 * version 16.0 and no Exchange, and it offers no UI factory, services or participant resolver.
 * LocalizerTests also uses it to build an OutlookContext.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using QuabeLio.Descriptors;
using Xunit;

namespace QuabeLio.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void AppointmentIdsAreKeptAcrossRuns()
        {
            // A fixed prefix plus a fresh Guid gives a key that no earlier run can have stored.
            var globalId = "040000008200E000" + Guid.NewGuid().ToString("N");
            var guid = Guid.NewGuid().ToString();
            using (var context = new OutlookContext(new TestAddIn()))
            {
                // CreateIdMap is a non-public instance method, so it is found by reflection, and
                // each call returns a new map.
                var createIdMap = typeof(OutlookContext).GetMethod("CreateIdMap", BindingFlags.Instance | BindingFlags.NonPublic);
                var firstRun = (IDictionary<string, string>)createIdMap.Invoke(context, null);
                firstRun[globalId] = guid;

                // A new map reads the file back, as the next start of Outlook does.
                var nextRun = (IDictionary<string, string>)createIdMap.Invoke(context, null);
                // Writing through the first map must persist, because this second map finds the
                // value without ever being given it.
                Assert.Equal(guid, nextRun[globalId]);
                nextRun.Remove(globalId);
                // The removal persists too: a third map no longer has the key, which also leaves
                // nothing behind from this run.
                Assert.False(((IDictionary<string, string>)createIdMap.Invoke(context, null)).ContainsKey(globalId));
            }
        }

        [Fact]
        public void OccurrencePeriodsKeepTheSeriesWallTimeAndExceptionsMatchByInstant()
        {
            var amsterdam = TimeZoneInfo.FindSystemTimeZoneById("Europe/Amsterdam");
            // The series runs 10:00-10:30 on the wall clock, on a day when the zone is still at
            // UTC+1.
            var definition = new AppointmentDefinition { Period = new DateTimeRangeWithZone(new DateTime(2026, 3, 27, 10, 0, 0), new DateTime(2026, 3, 27, 10, 30, 0), amsterdam) };
            var recurrence = new RecurrenceDescriptor();

            // Across the change to summer time the occurrence stays 10:00-10:30 on the wall clock.
            var afterChange = new DateTimeWithZone(new DateTime(2026, 3, 30, 10, 0, 0), amsterdam);
            var period = recurrence.GetPeriod(afterChange, definition);
            // After the change the zone is at UTC+2, so 10:00-10:30 local is 08:00-08:30 UTC. That
            // gives EndUtc 08:30 and a start of 08:00 in UTC.
            Assert.Equal(new DateTime(2026, 3, 30, 8, 30, 0), period.EndUtc);
            Assert.Equal(new DateTime(2026, 3, 30, 8, 0, 0), period.ConvertToTimeZone(TimeZoneInfo.Utc).Start);

            // An exception recorded in UTC is found for the same instant in the series' zone.
            var moved = new DateTimeRangeWithZone(new DateTime(2026, 3, 30, 14, 0, 0), new DateTime(2026, 3, 30, 15, 0, 0), amsterdam);
            // An original start of 08:00 UTC is the same instant as the 10:00 local occurrence,
            // although it is stored in a different zone.
            recurrence.Exceptions = new[] { new AppointmentOccurrenceDescriptor { OriginalStartTime = DateTimeWithZone.FromUtc(new DateTime(2026, 3, 30, 8, 0, 0), TimeZoneInfo.Utc), Period = moved } };
            // Assert.Same requires GetPeriod to return the exception's own Period object, not a
            // copy of it.
            Assert.Same(moved, recurrence.GetPeriod(afterChange, definition));
        }

        [Fact]
        public void ParticipantsEqualByEitherAddressCountOnceInHashedSets()
        {
            var ben = new ParticipantDescriptor { SmtpAddress = "ben.ortiz@example.test", ExchangeAddress = "/o=Example/cn=ben.ortiz" };
            // The three variants are an SMTP address in a different case with the same Exchange
            // address, the SMTP address alone, and the Exchange address alone in upper case.
            var sameBen = new[]
            {
                new ParticipantDescriptor { SmtpAddress = "Ben.Ortiz@Example.test", ExchangeAddress = "/o=Example/cn=ben.ortiz" },
                new ParticipantDescriptor { SmtpAddress = "ben.ortiz@example.test" },
                new ParticipantDescriptor { ExchangeAddress = "/O=EXAMPLE/CN=BEN.ORTIZ" }
            };
            foreach (var other in sameBen)
            {
                Assert.True(ParticipantEmailAddressEqualityComparer.Instance.Equals(ben, other));
                // Distinct collapses the pair only if the comparer's hash codes agree with its
                // Equals, even when one side has just one of the two addresses.
                Assert.Single(new[] { ben, other }.Distinct(ParticipantEmailAddressEqualityComparer.Instance));
            }
        }

        [Fact]
        public void ANewItemsIdEqualsItsSavedIdFromEitherSideAndCountsOnceInHashedSets()
        {
            var guid = Guid.NewGuid();
            var unsaved = new AppointmentId { ApplicationGuid = guid };
            var saved = new AppointmentId { ApplicationGuid = guid, GlobalAppointmentId = "040000008200E000AA" };

            // An unsaved id, which has only ApplicationGuid, equals its saved form in both
            // directions.
            Assert.True(unsaved.Equals(saved) && saved.Equals(unsaved));
            // For the HashSet to keep just one id, the two hash codes must match, even though only
            // one of the ids has a GlobalAppointmentId.
            Assert.Single(new HashSet<AppointmentId> { unsaved, saved });
            // Once both ids have a GlobalAppointmentId, different values make them unequal even
            // when the Guid is the same.
            Assert.NotEqual(saved, new AppointmentId { ApplicationGuid = guid, GlobalAppointmentId = "040000008200E000BB" });
        }

        internal class TestAddIn : IOutlookAddIn
        {
            public OutlookProfile CurrentProfile
            {
                // The distinguished name is built on AddInHarness.Dn, so contexts made with this
                // add-in use the same prefix as the harness.
                get { return new OutlookProfile("Ann Lee", AddInHarness.Dn + "ann.lee", "", "ann.lee@example.test", true, false); }
            }

            public OutlookUIFactory UIFactory { get { return null; } }
            /// <summary>
            /// LocalizerTests relies on fr-FR as a culture for which the add-in has no resources.
            /// </summary>
            public CultureInfo CurrentCulture { get { return CultureInfo.GetCultureInfo("fr-FR"); } }
            public Version OutlookProductVersion { get { return new Version(16, 0); } }
            public ExchangeConnectionMode ExchangeConnectionMode { get { return ExchangeConnectionMode.NoExchange; } }

            public bool ShouldBeActivated(IOutlookContext context)
            {
                return true;
            }

            public T Resolve<T>()
            {
                // Resolve returns default(T) for every T, so any service asked for comes back as
                // null or zero.
                return default(T);
            }

            public IParticipantResolver CreateParticipantResolver()
            {
                return null;
            }
        }
    }
}
