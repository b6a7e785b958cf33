/*
 * Drives appointment inspectors the way a user would, and checks the add-in's booking toolbar and
 * what reaches the booking server. Each test builds an AddInHarness, often with MoveMeeting101 so
 * the seed's first meeting falls on Day, and a mailbox file holding that meeting. It then opens
 * items and waits for the toolbar's single visible button. Results are read from the toolbar
 * controls, from message boxes the harness captured, or from the server through the
 * ITallerelHttpSession resolved from IoC. Helpers build mailbox JSON, expected tooltips and
 * occurrence ids, and InBrowserDialog runs clicks that open a browser dialog on their own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookStandIn;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using QuabeLio.UI;
using Tallerel;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace QuabeLio.Tests
{
    /// <summary>
    /// The booking toolbar of appointment inspectors, as a user works with it on the Outlook
    /// stand-in against the booking server stand-in.
    /// </summary>
    public class AppointmentModuleTests
    {
        /// <summary>
        /// Global appointment id of the seed's meeting 101; the mailbox item, the server lookups
        /// and OccurrenceId all start from it.
        /// </summary>
        private const string Meeting101 = "040000008200E00074C5B7101A82E00800000000C0FFEE0000000000000000000000000010000000A1B2C3D4E5F60718293A4B5C6D7E8F90";

        // The seed's meeting 101 (10:00 to 11:00, Room Alder and the projector) is moved to this day.
        private static readonly DateTime Day = DateTime.SpecifyKind(DateTime.Today.AddDays(2), DateTimeKind.Unspecified);

        [Fact]
        public void NewAppointmentWaitsThenOffersAddBookingsAndMenusOfTheResourcesWithTheirAvailability()
        {
            // MoveMeeting101 puts the seed meeting at 10:00 to 11:00 on Day, so a new item
            // starting at 10:30 overlaps it, and the room and projector that meeting holds come
            // back as taken.
            using (var harness = new AddInHarness(MoveMeeting101))
            {
                var item = New(harness, Day.AddHours(10.5));
                item.Display();
                // Right after Display only the waiting button shows; WaitFor then polls until Add
                // Bookings is the single visible button.
                Assert.Equal("Please wait...", Control(item, 1).Caption);
                WaitFor(item, "Add Bookings");

                // Control 4 lists rooms and control 5 other resources, each leaf named by its
                // submenu path.
                Assert.Equal(new[] { "North/Headquarters/Meeting rooms/Room Alder (8) (taken)", "North/Headquarters/Meeting rooms/Room Birch (4)",
                    "South/Harbour Office/Meeting rooms/Room Cedar (12)", "South/Harbour Office/Meeting rooms/Room Dogwood (6)" }, Open(item, 4));
                Assert.Equal(new[] { "North/Headquarters/Equipment/Projector (taken)", "South/Harbour Office/Catering/Coffee service" }, Open(item, 5));
            }
        }

        [Fact]
        public void BookingARoomFromTheMenuOpensTheNewBookingPageWithThatRoom()
        {
            using (var harness = new AddInHarness())
            {
                var item = New(harness, Day.AddHours(9));
                item.Display();
                WaitFor(item, "Add Bookings");
                Open(item, 4);

                // Leaves flattens the opened room menu into path and control pairs; Room Birch's
                // leaf is clicked inside InBrowserDialog, which returns the dialog's browser so
                // its post data can be read.
                var birch = Leaves((CommandBarPopup)Control(item, 4), "").Single(x => x.Key == "North/Headquarters/Meeting rooms/Room Birch (4)").Value;
                // The page receives a JSON workflow, and the test expects the room and location
                // ids in it as strings.
                var workflow = JObject.Parse(Encoding.UTF8.GetString(InBrowserDialog(birch.Execute).PostData.GetBytes()));
                Assert.Equal("12", (string)workflow["BookedRooms"]);
                Assert.Equal("1", (string)workflow["LocationId"]);
                // Closed without booking: the appointment can still be booked.
                WaitFor(item, "Add Bookings");
            }
        }

        [Fact]
        public void BookedMeetingShowsEditBookingsAndTheLocationTagAndSavedChangesReachTheServer()
        {
            // The server gives the meeting's subject with its prefix.
            Action<JObject> prefixed = seed => { MoveMeeting101(seed); seed["Meetings"][0]["Subject"] = "[Outlook] Quarterly review"; };
            // Find still finds "Quarterly review", because the mailbox item comes from
            // Meeting101Item with the plain subject; only the server copy has the prefix.
            using (var harness = new AddInHarness(prefixed, mailbox: Mailbox(Meeting101Item())))
            {
                var item = Find(harness, "Quarterly review");
                item.Display();
                WaitFor(item, "Edit Bookings");
                // Control 2 is the Edit button; its tooltip lists each booking of the meeting in
                // the format Bookings builds.
                Assert.Equal(Bookings("10:00 - 11:00"), Control(item, 2).TooltipText);
                // Saved with only its location tag, it sends nothing.
                item.Save();
                // A fixed pause instead of WaitFor, because the check is that nothing changes: the
                // server's subject must keep its prefix.
                Thread.Sleep(1000);
                Assert.Equal("[Outlook] Quarterly review", ServerMeeting().Subject);
                // After the save, the add-in writes the location tag into the item's Location.
                AddInHarness.WaitFor(() => item.Location == "[Headquarters]");

                item.Subject = "Annual review";
                item.Save();
                AddInHarness.WaitFor(() => ServerMeeting().Subject == "Annual review");

                item.Start = Day.AddHours(11);
                // The add-in takes a move as done once Outlook's property changes stop (100 ms).
                Thread.Sleep(300);
                item.Save();
                AddInHarness.WaitFor(() => ServerMeeting().MeetingPeriod.Start == Day.AddHours(11));
                // Moving the start by an hour moves both bookings, so the tooltip's times become
                // 11:00 - 12:00.
                AddInHarness.WaitFor(() => Control(item, 2).TooltipText == Bookings("11:00 - 12:00"));
            }
        }

        [Fact]
        public void BookedMeetingMovedAndClosedWithoutSavingKeepsItsPeriodOnTheServer()
        {
            using (var harness = new AddInHarness(MoveMeeting101, mailbox: Mailbox(Meeting101Item())))
            {
                // Outlook's prompt at the close is answered No: the changes are discarded.
                harness.Answer = System.Windows.Forms.DialogResult.No;
                var item = Find(harness, "Quarterly review");
                item.Display();
                WaitFor(item, "Edit Bookings");

                item.Start = Day.AddHours(11);
                Thread.Sleep(300);
                // Closing raises the save prompt, which is the last captured message; because it
                // is answered No, the server must still hold the 10:00 start.
                item.Close(2);
                Assert.Equal("Do you want to save changes?", harness.Messages.Last());
                Assert.Equal(Day.AddHours(10), ServerMeeting().MeetingPeriod.Start);
            }
        }

        [Fact]
        public void WorkflowResultCarriesTheFinalizedPagesMeetingOrElseTheServersOne()
        {
            using (var harness = new AddInHarness(MoveMeeting101, mailbox: Mailbox(Meeting101Item())))
            {
                // Waits for Synchronize as the sign that startup is done, because the steps below
                // use OutlookContext.Current and IoC services directly, without an inspector.
                AddInHarness.WaitFor(() => harness.VisibleMenuItems.Contains("Synchronize"));
                var item = new NativeAppointmentItem(Find(harness, "Quarterly review"), OutlookContext.Current, false);
                var booked = new Tallerel.Interchange.MeetingDescription { Subject = "Booked", Location = "Harbour Office" };
                var context = new Booking.AppointmentScenarioContext(true);

                // The finalized page is given as names alternating with values: CompletionData
                // carries a serialized meeting and Message carries text, and the result must take
                // both from the page.
                var fromPage = new PlayedBackStrategy(item, "CompletionData", Tallerel.Serialization.Serializer.JsonSerialize(booked), "Message", "Room Cedar was booked.")
                    .ExecuteApplicationScenario(context);
                Assert.True(fromPage.WasSuccessful);
                Assert.Equal("Harbour Office", fromPage.MeetingInfo.Location);
                Assert.Equal("Room Cedar was booked.", fromPage.Message);

                // With no page elements, the result falls back to the meeting the server holds,
                // and it has no message.
                var fromServer = new PlayedBackStrategy(item).ExecuteApplicationScenario(context);
                Assert.Equal("Quarterly review", fromServer.MeetingInfo.Subject);
                Assert.Null(fromServer.Message);
            }
        }

        /// <summary>
        /// Plays the scenario back on a browser double that ends on the finalized page, with the
        /// given page elements, instead of showing the browser dialog.
        /// </summary>
        private class PlayedBackStrategy : Booking.AppointmentScenarioStrategy
        {
            /// <summary>
            /// Names and values of the finalized page's elements, in turn, handed as they are to
            /// the browser double's Load.
            /// </summary>
            private readonly string[] _finalizedPage;

            /// <summary>
            /// The application service and HTTP session come from the add-in's IoC container, so
            /// the add-in must already be running.
            /// </summary>
            public PlayedBackStrategy(OutlookAppointmentItem item, params string[] finalizedPage)
                : base(item, Tallerel.IoC.Resolve<Services.IApplicationService>(), Tallerel.IoC.Resolve<ITallerelHttpSession>())
            {
                _finalizedPage = finalizedPage;
            }

            protected override void PlaybackScenario(Web.BrowserScenario scenario)
            {
                // Instead of showing the browser dialog, this attaches a double to the scenario,
                // runs the scenario, and then loads the finalized page so the scenario sees its
                // end.
                var browser = BrowserScenarioTests.Attach(scenario);
                scenario.Execute();
                // TrimEnd keeps a SiteUrl that ends in a slash from producing a double slash.
                browser.Load(ApplicationSettings.SiteUrl.TrimEnd('/') + "/Booking.NET/Finalization.mvc/Finalized", _finalizedPage);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeletingTheBookedMeetingOrCancellingAndSendingItDeletesItOnTheServer(bool cancelAndSend)
        {
            using (var harness = new AddInHarness(MoveMeeting101, mailbox: Mailbox(Meeting101Item())))
            {
                var item = Find(harness, "Quarterly review");
                item.Display();
                WaitFor(item, "Edit Bookings");

                // In the cancel-and-send case the meeting status is set and the item sent; in
                // either case the server lookup of meeting 101's id must come to -1.
                if (cancelAndSend)
                {
                    item.MeetingStatus = 5;
                    item.Send();
                }
                else
                {
                    item.Delete();
                }
                var session = IoC.Resolve<ITallerelHttpSession>();
                AddInHarness.WaitFor(() => session.GetMeetingIdByOutlookAppointmentId(new AppointmentId { GlobalAppointmentId = Meeting101 }) == -1);
            }
        }

        [Fact]
        public void PastReadOnlyInvitedAndEndlessAppointmentsShowWhyOnTheMessageButton()
        {
            // Item builds saved items; the Access and MeetingStatus values set here are the ones
            // the reasons below expect for a read-only item and an invitation.
            var readOnly = Item("Read only", Day.AddHours(9));
            readOnly["Access"] = 2;
            var invitation = Item("Invitation", Day.AddHours(9));
            invitation["MeetingStatus"] = 3;
            using (var harness = new AddInHarness(mailbox: Mailbox(readOnly, invitation)))
            {
                var endless = New(harness, Day.AddHours(9));
                endless.Display();
                WaitFor(endless, "Add Bookings");
                // Getting the recurrence pattern turns the item into a series after its toolbar
                // has loaded; endlessAtOnce does the same while the toolbar still shows the
                // waiting button.
                endless.GetRecurrencePattern();
                // Made a series while its toolbar still loads.
                var endlessAtOnce = New(harness, Day.AddHours(9));
                endlessAtOnce.Display();
                Assert.Equal("Please wait...", Control(endlessAtOnce, 1).Caption);
                endlessAtOnce.GetRecurrencePattern();

                // Each item maps to the text expected both on its message button's tooltip and in
                // the message box; the first item started a day ago.
                var reasons = new Dictionary<AppointmentItem, string>
                {
                    { New(harness, DateTime.Now.AddDays(-1)), "Bookings cannot be made for appointments in the past." },
                    { Find(harness, "Read only"), "You do not have permission to modify this appointment in Outlook." },
                    { Find(harness, "Invitation"), "This appointment is a meeting invitation. Only the organizer can book resources for it." },
                    { endless, "Recurrences without an end date are not supported." },
                    { endlessAtOnce, "Recurrences without an end date are not supported." }
                };
                foreach (var reason in reasons)
                {
                    reason.Key.Display();
                    WaitFor(reason.Key, "Important Message", reason.Value);
                    ((CommandBarButton)Control(reason.Key, 3)).Execute();
                    // Clicking the message button (control 3) shows the reason in a message box,
                    // which the harness records and closes.
                    Assert.Equal(reason.Value, harness.Messages.Last());
                }
            }
        }

        [Fact]
        public void UserNotLoggedInSeesLoginAndCanBookOnceLoggedInFromIt()
        {
            // The wrong stored password leaves the add-in logged out, so the toolbar offers Log
            // In.
            using (var harness = new AddInHarness(password: "wrong"))
            {
                var item = New(harness, Day.AddHours(9));
                item.Display();
                WaitFor(item, "Log In", "You are not logged in to Tallerel Booking.");

                // The login page stores the password the user types.
                InBrowserDialog(((CommandBarButton)Control(item, 3)).Execute,
                    () => Registry.CurrentUser.OpenSubKey(@"Software\Tallerel\QuabeLio\Passwords", true).SetValue(AddInHarness.Dn + "ann.lee", "ann-pw"));
                // Once the right password is stored, the toolbar switches to Add Bookings without
                // reopening the item.
                WaitFor(item, "Add Bookings");
            }
        }

        [Fact]
        public void InvitingAResourceMailboxShowsItsBookingAndWhenItIsTaken()
        {
            using (var harness = new AddInHarness(MoveMeeting101))
            {
                var item = New(harness, Day.AddHours(9));
                item.Display();
                WaitFor(item, "Add Bookings");

                // Adding the room's mailbox as a recipient counts as a booking: the Edit tooltip
                // shows Room Alder from 9:00 to 9:30, with the end shown as time only.
                item.Recipients.Add("room.alder@example.test").Resolve();
                WaitFor(item, "Edit Bookings", "Room Alder" + Environment.NewLine + "(" + Day.AddHours(9).ToString("g") + " - " + Day.AddHours(9.5).ToString("t") + ") ");
                // At 10:30 the item overlaps meeting 101, which holds Room Alder, so the toolbar
                // turns to the unavailability message.
                item.Start = Day.AddHours(10.5);
                WaitFor(item, "Important Message", "The invited resource Room Alder is unavailable at this time.");
            }
        }

        [Fact]
        public void NewAppointmentKeepsItsApplicationIdOnceSavedAndReopened()
        {
            using (var harness = new AddInHarness())
            {
                var item = New(harness, Day.AddHours(9));
                item.Display();
                WaitFor(item, "Add Bookings");
                // The application id comes from the add-in's record of the open appointment, and
                // it must stay the same after the item is closed and displayed again.
                var id = OutlookContext.Current.FindOpenAppointment(x => x.Item == item).ApplicationGuid;

                item.Close(0);
                item.Display();
                WaitFor(item, "Add Bookings");
                Assert.Equal(id, OutlookContext.Current.FindOpenAppointment(x => x.Item == item).ApplicationGuid);
            }
        }

        [Fact]
        public void RemovingTheRecurrenceOfASavedSeriesAllowsBookingIt()
        {
            using (var harness = new AddInHarness())
            {
                var item = New(harness, Day.AddHours(9));
                item.GetRecurrencePattern().Occurrences = 3;
                item.Save();
                item.Display();
                // A series of three occurrences that is saved before it is opened is refused with
                // this message.
                WaitFor(item, "Important Message", "Bookings cannot be added to an existing recurring appointment.");

                item.ClearRecurrencePattern();
                // Clearing the recurrence while the inspector is open brings back Add Bookings.
                WaitFor(item, "Add Bookings");
            }
        }

        [Fact]
        public void NewSeriesWithAResourceMailboxStillAsksToBeSavedAfterAMove()
        {
            using (var harness = new AddInHarness())
            {
                var item = New(harness, Day.AddHours(9));
                item.Display();
                WaitFor(item, "Add Bookings");
                item.GetRecurrencePattern().Occurrences = 3;
                item.Recipients.Add("room.alder@example.test").Resolve();
                const string saveFirst = "Save the appointment to create the recurrence in Tallerel Booking.";
                // A new series with a resource mailbox must be saved first; the check below is
                // that a later move does not replace this message.
                WaitFor(item, "Important Message", saveFirst);

                item.Start = Day.AddHours(13);
                Thread.Sleep(1000);
                // After a fixed second for any move handling, the message button must still be
                // visible with the save-first tooltip; if it is hidden, the empty string makes the
                // assert fail.
                Assert.Equal(saveFirst, Control(item, 3).Visible ? Control(item, 3).TooltipText : "");
            }
        }

        /// <summary>
        /// The booked meeting made a daily series of 3 and renamed, its second occurrence opened,
        /// moved and saved, its third deleted from the calendar.
        /// </summary>
        [Fact]
        public void BookedSeriesItsOpenOccurrenceAndADeletedOneReachTheServerWhenSaved()
        {
            using (var harness = new AddInHarness(MoveMeeting101, mailbox: Mailbox(Meeting101Item())))
            {
                var pattern = DailySeriesOf3(harness);
                // An occurrence is looked up by its original start, here 10:00 on the day after
                // the first.
                var second = pattern.GetOccurrence(Day.AddDays(1).AddHours(10));
                second.Display();
                // Bookings' days argument shifts the expected tooltip dates by one day.
                WaitFor(second, "Edit Bookings", Bookings("10:00 - 11:00", 1));
                second.Start = Day.AddDays(1).AddHours(11);
                Thread.Sleep(300);
                second.Save();
                WaitFor(second, "Edit Bookings", Bookings("11:00 - 12:00", 1));
                Assert.Equal(Day.AddDays(1).AddHours(11), ServerMeeting(1).MeetingPeriod.Start);

                pattern.GetOccurrence(Day.AddDays(2).AddHours(10)).Delete();
                // After one occurrence is deleted, the test waits for the lookup of that
                // occurrence's id to return -511.
                AddInHarness.WaitFor(() => IoC.Resolve<ITallerelHttpSession>().GetMeetingIdByOutlookAppointmentId(OccurrenceId(2)) == -511);
            }
        }

        /// <summary>
        /// The booked daily series of 3: its second occurrence moved in the calendar, then the whole
        /// series deleted there. A day past the series is no occurrence of it.
        /// </summary>
        [Fact]
        public void BookedSeriesOccurrenceMovedInTheCalendarThenTheSeriesDeletedReachTheServer()
        {
            using (var harness = new AddInHarness(MoveMeeting101, mailbox: Mailbox(Meeting101Item())))
            {
                var session = IoC.Resolve<ITallerelHttpSession>();
                var pattern = DailySeriesOf3(harness);
                var second = pattern.GetOccurrence(Day.AddDays(1).AddHours(10));
                // The start is moved by one hour, to 11:00, in the calendar without opening an
                // inspector.
                second.Start = second.Start.AddHours(1);
                second.Save();
                AddInHarness.WaitFor(() => ServerMeeting(1).MeetingPeriod.Start == Day.AddDays(1).AddHours(11));
                // Bookings writes the date and a space in the first 11 characters, so
                // Substring(11) keeps only the times; both bookings moved with the meeting.
                Assert.Equal(new[] { "11:00 - 12:00", "11:00 - 12:00" }, ServerMeeting(1).BookingInfo.Select(b => b.BookingPeriod.Substring(11)));
                Assert.Equal(Day.AddDays(2).AddHours(10), ServerMeeting(2).MeetingPeriod.Start);
                // OccurrenceId(3) is a day past the three occurrences, so the server has no
                // meeting for it.
                Assert.Equal(-1, session.GetMeetingIdByOutlookAppointmentId(OccurrenceId(3)));

                // Deleting the series, found by its new subject, must remove its own id and the id
                // of every occurrence.
                Find(harness, "Daily review").Delete();
                AddInHarness.WaitFor(() => session.GetMeetingIdByOutlookAppointmentId(new AppointmentId { GlobalAppointmentId = Meeting101 }) == -1);
                Assert.All(new[] { 0, 1, 2 }, days => Assert.Equal(-1, session.GetMeetingIdByOutlookAppointmentId(OccurrenceId(days))));
            }
        }

        /// <summary>
        /// Meeting 101 made a daily series of 3 and renamed in its inspector, saved and closed, once
        /// the server has the series; its pattern.
        /// </summary>
        private static RecurrencePattern DailySeriesOf3(AddInHarness harness)
        {
            var item = Find(harness, "Quarterly review");
            item.Display();
            WaitFor(item, "Edit Bookings");
            var pattern = item.GetRecurrencePattern();
            pattern.RecurrenceType = 0;
            pattern.Occurrences = 3;
            item.Subject = "Daily review";
            item.Save();
            item.Close(0);
            // Waits until the occurrence one day in carries the new subject on the server, which
            // shows the server has the series before the pattern is handed back.
            AddInHarness.WaitFor(() => ServerMeeting(1)?.Subject == "Daily review");
            return pattern;
        }

        private static AppointmentItem New(AddInHarness harness, DateTime start)
        {
            var item = harness.Outlook.CreateItem(1);
            item.Start = start;
            return item;
        }

        private static AppointmentItem Find(AddInHarness harness, string subject)
        {
            // Single throws when no item, or more than one, has the subject, so the subjects in a
            // mailbox must differ.
            return harness.Outlook.Session.GetDefaultFolder(9).Items.Cast<AppointmentItem>().Single(i => i.Subject == subject);
        }

        /// <summary>
        /// The n-th control of the inspector's booking toolbar: Add, Edit, message button, Book
        /// Room, Book Other.
        /// </summary>
        private static CommandBarControl Control(AppointmentItem item, int index)
        {
            // Controls are indexed from 1.
            return item.GetInspector.CommandBars.Item("Tallerel").Controls.Item(index);
        }

        /// <summary>
        /// Waits until the toolbar shows the button with that caption (and tooltip) as the only one.
        /// </summary>
        private static void WaitFor(AppointmentItem item, string caption, string toolTip = null)
        {
            AddInHarness.WaitFor(() =>
            {
                // Only the first three controls are counted, so the two popup menus never take
                // part in the single-button check.
                var shown = Enumerable.Range(1, 3).Select(i => Control(item, i)).Where(c => c.Visible).ToList();
                // A disabled button, a second visible one or a different caption or tooltip keeps
                // the loop polling until AddInHarness.WaitFor's 20-second deadline.
                return shown.Count == 1 && shown[0].Enabled && shown[0].Caption == caption && (toolTip == null || shown[0].TooltipText == toolTip);
            });
        }

        /// <summary>
        /// Opens a popup menu of the toolbar; its resources by submenu path, "(taken)" when unavailable.
        /// </summary>
        private static string[] Open(AppointmentItem item, int index)
        {
            var menu = (CommandBarPopup)Control(item, index);
            Assert.True(menu.Visible && menu.Enabled);
            // The popup is executed first, as a user opens it, and only then are its leaves read.
            menu.Execute();
            return Leaves(menu, "").Select(x => x.Key + (x.Value.Enabled ? "" : " (taken)")).ToArray();
        }

        private static IEnumerable<KeyValuePair<string, CommandBarControl>> Leaves(CommandBarPopup menu, string path)
        {
            // Recurses into each submenu, adding its caption and a slash, so a room reads like
            // "North/Headquarters/Meeting rooms/Room Birch (4)".
            return menu.Controls.Cast<CommandBarControl>().SelectMany(c => c is CommandBarPopup
                ? Leaves((CommandBarPopup)c, path + c.Caption + "/")
                : new[] { new KeyValuePair<string, CommandBarControl>(path + c.Caption, c) });
        }

        /// <summary>
        /// Runs the click that opens a browser dialog (it waits for the dialog, as in Outlook), then,
        /// while the dialog shows, what the user does in it, and closes it; its browser is returned.
        /// </summary>
        private static WebViewer InBrowserDialog(Action click, Action inDialog = null)
        {
            // The click runs on its own thread because it returns only after the dialog closes;
            // meanwhile the test thread finds the dialog, acts in it and closes it.
            var clicked = new Thread(() => click());
            clicked.Start();
            Form dialog = null;
            // Any open form that holds a WebViewer is taken as the dialog.
            AddInHarness.WaitFor(() => (dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Controls.OfType<WebViewer>().Any())) != null);
            if (inDialog != null) inDialog();
            var browser = dialog.Controls.OfType<WebViewer>().Single();
            // Close is invoked on the dialog's own thread, and the click thread must then end
            // within 20 seconds.
            dialog.Invoke(new Action(dialog.Close));
            Assert.True(clicked.Join(20000));
            return browser;
        }

        private static string Bookings(string times, int days = 0)
        {
            // For each of Room Alder and the projector: the name, a new line, then the date and a
            // space, the times, and a trailing space.
            var day = Day.AddDays(days).ToString("yyyy-MM-dd ");
            return "Room Alder" + Environment.NewLine + "(" + day + times + ") " + Environment.NewLine + "Projector" + Environment.NewLine + "(" + day + times + ") ";
        }

        private static Tallerel.Interchange.MeetingDescription ServerMeeting(int? days = null)
        {
            // With no days the series' own id is used; with a number, that occurrence's id.
            var id = days == null ? new AppointmentId { GlobalAppointmentId = Meeting101 } : OccurrenceId(days.Value);
            return IoC.Resolve<ITallerelHttpSession>().GetMeetingInfoByOutlookAppointmentId(id);
        }

        /// <summary>
        /// The id of meeting 101's occurrence on the day that many days after its first, as Outlook
        /// gives it: the series' global id with that date in bytes 16 to 19.
        /// </summary>
        private static AppointmentId OccurrenceId(int days)
        {
            var day = Day.AddDays(days);
            // Puts the year in the high 16 bits and the month and day in one byte each, written as
            // 8 hex digits; month 3, day 7 ends in "0307".
            var date = ((day.Year << 16) | (day.Month << 8) | day.Day).ToString("X8");
            // Hex characters 32 to 39 are bytes 16 to 19, and the original start is 10:00 that day
            // passed through InLocalTimeZone.
            return new AppointmentId { GlobalAppointmentId = Meeting101.Substring(0, 32) + date + Meeting101.Substring(40), OriginalOccurrenceStartTime = day.AddHours(10).InLocalTimeZone() };
        }

        private static void MoveMeeting101(JObject seed)
        {
            // The ".." path finds every LocalTime at any depth under the first meeting, so its
            // period and its bookings move together.
            foreach (var time in seed.SelectTokens("Meetings[0]..LocalTime").Cast<JValue>())
            {
                // Each value keeps its time of day, so 10:00 becomes 10:00 on Day.
                time.Value = Day + ((DateTime)time.Value).TimeOfDay;
            }
        }

        /// <summary>
        /// Meeting 101 of the seed as Ann Lee sent it, with its ids.
        /// </summary>
        private static JObject Meeting101Item()
        {
            var item = Item("Quarterly review", Day.AddHours(10));
            item["EntryID"] = "00000000D2A3B4C5E6F70819203142536475869701000000000000000000000000";
            item["GlobalAppointmentID"] = Meeting101;
            item["MeetingStatus"] = 1;
            item["Sent"] = true;
            // Recipients are resolved directory entries built from Dn, the first with a different
            // response status from the second.
            item["Recipients"] = new JArray(new[] { "ann.lee", "ben.ortiz" }.Select((cn, i) => new JObject
            {
                ["Name"] = cn, ["Address"] = AddInHarness.Dn + cn, ["_smtp"] = cn + "@example.test", ["_entryType"] = "EX",
                ["Resolved"] = true, ["MeetingResponseStatus"] = i == 0 ? 1 : 3
            }));
            return item;
        }

        /// <summary>
        /// A saved one-hour appointment of the mailbox file.
        /// </summary>
        private static JObject Item(string subject, DateTime start)
        {
            // Fresh GUIDs keep the ids of items apart, and the global id shares its first 32
            // characters with Meeting101.
            return new JObject
            {
                ["EntryID"] = "00000000" + Guid.NewGuid().ToString("N"), ["GlobalAppointmentID"] = "040000008200E00074C5B7101A82E008" + Guid.NewGuid().ToString("N"),
                ["Subject"] = subject, ["Start"] = start, ["End"] = start.AddHours(1), ["Organizer"] = "Ann Lee"
            };
        }

        private static string Mailbox(params JObject[] items)
        {
            var file = Path.GetTempFileName();
            // A temporary JSON file with a calendar entry id and the items; its path goes to the
            // harness as the mailbox.
            File.WriteAllText(file, new JObject { ["CalendarEntryID"] = "00000000AA", ["Items"] = new JArray(items) }.ToString());
            return file;
        }
    }
}
