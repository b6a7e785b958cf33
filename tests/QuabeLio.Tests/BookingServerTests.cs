/*
 * Starts the booking server in-process on a free loopback port, using the seed.json beside its
 * assembly, and points the shared application settings at it. Each test then drives the server
 * through TallerelHttpSession as ann.lee. xUnit builds a new instance for every test, so each test
 * gets a fresh server from the constructor and Dispose shuts it down. Changes one test makes to
 * seeded meeting 101, such as moving or deleting it, therefore never reach the next test. The
 * helpers build a session for a given password, a logged-in session, the seeded appointment's id
 * and a descriptor of that appointment, and check whether a room is free for one hour.
 */
namespace QuabeLio.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    using Tallerel.Interchange;

    using QuabeLio.Descriptors;
    using QuabeLio.Net;
    using QuabeLio.Security;

    using Xunit;

    using BookingServer = QuabeLio.Server.BookingServer;

    /// <summary>
    /// The booking server stand-in (stubs/Server), started in-process on its shipped seed and
    /// driven through the add-in's own TallerelHttpSession.
    /// </summary>
    public class BookingServerTests : IDisposable
    {
        private const string AnnDistinguishedName = "/o=Example/ou=First Administrative Group/cn=Recipients/cn=ann.lee";
        private const int ReviewMeetingId = 101;
        private const string RoomAlder = "Room Alder";
        private static readonly DateTime ReviewStart = new DateTime(2026, 12, 16, 10, 0, 0);

        private readonly BookingServer _server;

        public BookingServerTests()
        {
            // Binding port 0 lets the operating system choose a free port, and the listener is
            // stopped straight away so the server can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ApplicationSettings.SettingsProvider = new RegistryApplicationSettings { SiteUrl = "http://127.0.0.1:" + port + "/" };
            // The tests rely on what the seed holds: ann.lee as user 1 with password ann-pw, and
            // meeting 101 with Room Alder booked at ReviewStart.
            _server = new BookingServer(port, Path.Combine(Path.GetDirectoryName(typeof(BookingServer).Assembly.Location), "seed.json"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void RightPasswordLogsInAndWrongOneFails()
        {
            // Session stores this password for Ann's name before the login, so the login fails.
            // The next Session call overwrites the stored value.
            Assert.False(Session("wrong").Login());

            var session = Session("ann-pw");
            Assert.True(session.Login());
            Assert.Equal(1, session.SessionUserId);
        }

        [Fact]
        public void SynchronizedSubjectAndPeriodAreReadBackAndMoveTheBookings()
        {
            var session = LoggedIn();
            var moved = new DateTimeRangeWithZone(ReviewStart.AddDays(1), ReviewStart.AddDays(1).AddHours(2), TimeZoneInfoHelper.Local);
            // Room Alder starts out unavailable because the seeded meeting holds it at
            // ReviewStart.
            Assert.False(IsAvailable(session, RoomAlder, ReviewStart));

            // The descriptor from Review carries the seeded meeting's appointment id, so the
            // server updates meeting 101 rather than adding a new meeting.
            session.Synchronize(SyncRequest.CreateUpdateRequest(Review("Moved review", moved), "BookingServerTests"));

            var meeting = session.GetMeetingInfoByOutlookAppointmentId(ReviewId());
            Assert.Equal("Moved review", meeting.Subject);
            // This uses == rather than Assert.Equal, so the range type's own equality operator
            // decides the match.
            Assert.True(meeting.MeetingPeriod == moved);
            // The booking moves with the meeting: the old hour is freed and the same hour one day
            // later is taken.
            Assert.True(IsAvailable(session, RoomAlder, ReviewStart));
            Assert.False(IsAvailable(session, RoomAlder, ReviewStart.AddDays(1)));
        }

        [Fact]
        public void DeletedMeetingIsNotFoundAndFreesItsRooms()
        {
            var session = LoggedIn();
            Assert.Equal(ReviewMeetingId, session.GetMeetingIdByOutlookAppointmentId(ReviewId()));

            session.DeleteMeetingWithAppointmentId(ReviewId());

            // Once the meeting is deleted, the lookup returns the NotFound response code in place
            // of a meeting id.
            Assert.Equal((int)OutlookResponseCode.NotFound, session.GetMeetingIdByOutlookAppointmentId(ReviewId()));
            Assert.Null(session.GetMeetingInfoByOutlookAppointmentId(ReviewId()));
            Assert.True(IsAvailable(session, RoomAlder, ReviewStart));
        }

        private static TallerelHttpSession Session(string password)
        {
            // The password goes into the static settings that every session shares, so the most
            // recent call decides what any later login sends.
            ApplicationSettings.SetPasswordForDistinguishedName(AnnDistinguishedName, password);
            return new TallerelHttpSession(new QuabeLioCredentials(AnnDistinguishedName, ApplicationSettings.SettingsProvider),
                "Outlook (PNBUID: " + AnnDistinguishedName + "; PNBATTR: ASM QuabeLio,AV 1.0.0.0)");
        }

        private static TallerelHttpSession LoggedIn()
        {
            var session = Session("ann-pw");
            Assert.True(session.Login());
            return session;
        }

        private static bool IsAvailable(TallerelHttpSession session, string name, DateTime start)
        {
            // Single throws if the seed has no room of this name, or more than one.
            return session.GetResources(start, start.AddHours(1), 1).Single(r => r.Name == name).Available;
        }

        // The seeded meeting's appointment (seed.json, meeting 101).
        private static AppointmentId ReviewId()
        {
            // These ids must equal those of meeting 101 in seed.json for the server to find that
            // meeting.
            return new AppointmentId
            {
                ApplicationGuid = new Guid("6f1c2d3e-4b5a-4c7d-8e9f-0a1b2c3d4e5f"),
                EntryId = "00000000D2A3B4C5E6F70819203142536475869701000000000000000000000000",
                GlobalAppointmentId = "040000008200E00074C5B7101A82E00800000000C0FFEE0000000000000000000000000010000000A1B2C3D4E5F60718293A4B5C6D7E8F90"
            };
        }

        /// <summary>
        /// Builds a full descriptor with Ann as organizer and only participant, which Synchronize
        /// sends as an update of the seeded meeting.
        /// </summary>
        private static AppointmentDescriptor Review(string subject, DateTimeRangeWithZone period)
        {
            var ann = new ParticipantDescriptor { Firstname = "Ann", Lastname = "Lee", SmtpAddress = "ann.lee@example.test", ExchangeAddress = AnnDistinguishedName, ResponseType = ParticipantResponseType.Organizer };
            return new AppointmentDescriptor
            {
                Id = ReviewId(),
                Definition = new AppointmentDefinition { Subject = subject, Period = period, Participants = new[] { ann }, IsPublic = true },
                Owner = ann,
                ParentEntryId = "Calendar"
            };
        }
    }
}
