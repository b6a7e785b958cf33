using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using QuabeLio.Calendar;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using Tallerel;
using Xunit;

namespace QuabeLio.Tests
{
    /// <summary>
    /// Calendar changes made without opening the item (the explorer list's Move, Copy and Delete do
    /// what these tests do: change, then Save; Copy; Delete) reach the server through the calendar
    /// module and its queue.
    /// </summary>
    public class CalendarModuleTests
    {
        [Fact]
        public void MovingThenDeletingABookedAppointmentInTheListMovesThenDeletesTheServersMeeting()
        {
            string globalId;
            using (var harness = Booked(out globalId))
            {
                var requests = Requests(harness);
                var session = IoC.Resolve<ITallerelHttpSession>();
                var id = new AppointmentId { GlobalAppointmentId = globalId };
                var item = harness.Outlook.Session.GetDefaultFolder(9).Items.Item(1);

                item.Start = item.Start.AddHours(1);
                item.Save();
                AddInHarness.WaitFor(() => requests.Count == 1);
                Assert.Equal(SyncAction.Update, requests[0].Action);
                var meeting = session.GetMeetingInfoByOutlookAppointmentId(id);
                Assert.Equal(new DateTime(2026, 12, 16, 11, 0, 0), meeting.MeetingPeriod.Start);

                item.Delete();
                AddInHarness.WaitFor(() => requests.Count == 2);
                Assert.Equal(SyncAction.Delete, requests[1].Action);
                Assert.True(session.GetMeetingIdByOutlookAppointmentId(id) < 0);
            }
        }

        /// <summary>
        /// Deleting the copy afterwards shows the queue is past the copy, and that a suppressed add
        /// still leaves the copy known to the module.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void CopyingABookedAppointmentSendsTheCopyOnlyWhenTheServerAllowsIt(bool copyAllowed, bool suppressItemAdd, bool copySent)
        {
            string globalId;
            using (var harness = Booked(out globalId, settings =>
            {
                settings["AllowedCalendarSyncActions"] = copyAllowed ? new JArray(1, 0, 2) : new JArray(1, 0);
                settings["SuppressItemAddEvent"] = suppressItemAdd;
            }))
            {
                var requests = Requests(harness);
                var copy = harness.Outlook.Session.GetDefaultFolder(9).Items.Item(1).Copy();
                var copyId = new AppointmentId { GlobalAppointmentId = copy.GlobalAppointmentID };
                if (copySent)
                {
                    AddInHarness.WaitFor(() => requests.Count == 1);
                    Assert.True(IoC.Resolve<ITallerelHttpSession>().GetMeetingIdByOutlookAppointmentId(copyId) > 101);
                }

                copy.Delete();
                AddInHarness.WaitFor(() => requests.Any(r => r.Action == SyncAction.Delete));
                Assert.Equal(copySent ? new[] { SyncAction.Copy, SyncAction.Delete } : new[] { SyncAction.Delete }, requests.Select(r => r.Action).ToArray());
                Assert.Equal(copyId, requests.Last().Appointment.Id);
            }
        }

        /// <summary>
        /// An unchanged descriptor, a change to an open item (one already saved, and a new one saved
        /// while open), another user's change and a delete the server does not allow send nothing:
        /// only the last move does.
        /// </summary>
        [Fact]
        public void ChangesTheRulesExcludeSendNothing()
        {
            using (var harness = new AddInHarness(seed => seed["Settings"]["Handshake"]["Settings"]["AllowedCalendarSyncActions"] = new JArray(1)))
            {
                var requests = Requests(harness);
                var item = harness.Outlook.CreateItem(1);
                item.Subject = "Planning";
                item.Save();

                item.Location = "Hall";
                item.Save();

                item.Display();
                item.Start = item.Start.AddHours(1);
                item.Save();
                item.Close(0);

                var fresh = harness.Outlook.CreateItem(1);
                fresh.Display();
                fresh.Save();
                fresh.Start = fresh.Start.AddHours(1);
                fresh.Save();

                item.Subject = "Planning (renamed by Ben)";
                using (var changed = new NativeAppointmentItem(item, IoC.Resolve<IOutlookContext>(), false))
                {
                    IoC.Resolve<TallerelCalendarEventQueue>().Enqueue(new CalendarEvent
                    {
                        AppointmentDescriptor = changed.ToFullDescriptor(), EventType = EventType.ItemChanged, Originator = "Ben Ortiz", GeneratedByCurrentUser = false
                    });
                }

                fresh.Close(1);
                fresh.Delete();

                item.Start = item.Start.AddHours(1);
                item.Save();
                AddInHarness.WaitFor(() => requests.Count > 0);
                var update = requests.Single();
                Assert.Equal(SyncAction.Update, update.Action);
                Assert.Equal(item.GlobalAppointmentID, update.Appointment.Id.GlobalAppointmentId);
            }
        }

        /// <summary>
        /// The harness on a mailbox whose one appointment is the seed's meeting 101: the server finds
        /// a meeting by the global appointment id first, so the seed's is set to the appointment's.
        /// </summary>
        private static AddInHarness Booked(out string globalId, Action<JObject> settings = null)
        {
            var mailbox = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var item = new OutlookStandIn.Application(mailbox, AddInHarness.Dn + "ann.lee", "Ann Lee", "ann.lee@example.test").CreateItem(1);
            item.Subject = "Quarterly review";
            item.Start = new DateTime(2026, 12, 16, 10, 0, 0);
            item.End = new DateTime(2026, 12, 16, 11, 0, 0);
            item.Save();
            var id = globalId = item.GlobalAppointmentID;
            return new AddInHarness(seed =>
            {
                seed["Meetings"][0]["GlobalAppointmentId"] = seed["Meetings"][0]["OutlookEntryId"] = id;
                seed["Meetings"][0]["EntryId"] = item.EntryID;
                if (settings != null) settings((JObject)seed["Settings"]["Handshake"]["Settings"]);
            }, mailbox: mailbox);
        }

        /// <summary>
        /// The requests the add-in's calendar queue sends to the server, once connected (the queue
        /// follows the server's settings) and logged in, as the menu shows.
        /// </summary>
        private static List<SyncRequest> Requests(AddInHarness harness)
        {
            AddInHarness.WaitFor(() => harness.VisibleMenuItems.Contains("Synchronize"));
            var requests = new List<SyncRequest>();
            IoC.Resolve<TallerelCalendarEventQueue>().PerformedSyncRequest += (sender, e) => { lock (requests) requests.Add(e.SyncRequest); };
            return requests;
        }
    }
}
