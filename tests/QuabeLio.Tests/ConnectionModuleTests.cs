/*
 * Tests drive the add-in through AddInHarness and check what the user can see: the popup menu's
 * visible captions, the messages shown, the credentials dialog, and the server's copy of a
 * meeting. A harness is built from a seed whose Settings.Handshake part a test can change, and
 * optionally from a mailbox file that Mailbox writes. WaitForMenu polls the menu until it shows
 * the expected captions in order. Item finds a menu control by caption, and Answer fills and
 * accepts the next credentials dialog on its own thread. Each harness is disposed at the end of
 * its using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using QuabeLio.UI;
using Xunit;

namespace QuabeLio.Tests
{
    /// <summary>
    /// The Tallerel menu as the connection module keeps it: the items the connection, the token
    /// and the login allow, connecting again after a failure, the credentials dialog of a server
    /// in Windows mode, and the calendar that Synchronize sends.
    /// </summary>
    public class ConnectionModuleTests
    {
        private const string About = "About Tallerel Booking";
        private const string Message = "Important message";
        private const string Web = "Open Tallerel Booking";
        /// <summary>
        /// The captions are joined with '|' so a test can split them back into the ordered array
        /// that WaitForMenu expects, which means no caption may itself contain '|'.
        /// </summary>
        private const string ConnectedAndLoggedIn = Message + "|Settings...|Synchronize|" + Web + "|" + About;
        /// <summary>
        /// The mailbox file and the server lookups both use this id, so they refer to the same
        /// meeting.
        /// </summary>
        private const string GlobalId = "040000008200E00074C5B7101A82E00800000000C0FFEE0000000000000000000000000010000000A1B2C3D4E5F60718293A4B5C6D7E8F90";

        /// <summary>
        /// The first case keeps the seed's handshake and expects the full menu. A wrong password
        /// with an empty Message and the web item switched off leaves only Log In, Create Account
        /// and About. A suspended handshake drops Settings and Synchronize but keeps the message
        /// and web items.
        /// </summary>
        [Theory]
        [InlineData("ann-pw", "{}", ConnectedAndLoggedIn)]
        [InlineData("wrong", "{ Message: '', Settings: { ShowOpenInWebMenuItem: false } }", "Log In...|Create Account...|" + About)]
        [InlineData("ann-pw", "{ Suspended: true, SuspendedReason: 'Maintenance' }", Message + "|" + Web + "|" + About)]
        public void MenuShowsWhatTheTokenAndTheLoginAllow(string password, string handshake, string items)
        {
            // Merge adds the case's JSON to the seed's handshake, so keys the case doesn't name
            // keep their seed values, and "{}" leaves the handshake as it is.
            using (var harness = new AddInHarness(seed => ((JObject)seed["Settings"]["Handshake"]).Merge(JObject.Parse(handshake)), password: password))
            {
                // The split keeps the captions in order, and WaitForMenu compares that order as
                // well as the captions.
                WaitForMenu(harness, items.Split('|'));
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndImportantMessageTheTokensMessage()
        {
            using (var harness = new AddInHarness())
            {
                WaitForMenu(harness, ConnectedAndLoggedIn.Split('|'));
                // Executing each item should add exactly one entry to harness.Messages, and the
                // wait below polls until both entries are there.
                Item(harness, About).Execute();
                Item(harness, Message).Execute();

                AddInHarness.WaitFor(() => harness.Messages.Count == 2);
                var version = OutlookContext.Current.AddInInfo.ProductVersion;
                // Environment.NewLine is turned into "\n" before comparing, so the expected text
                // can be written with "\n" on any platform.
                Assert.Equal(string.Format("About Tallerel Booking\n\nVersion {0}\n\nFor help, contact your help desk.\nsupport@helpdesk.example", version),
                    harness.Messages[0].Replace(Environment.NewLine, "\n"));
                Assert.Equal("Booking server stand-in: demo data only.", harness.Messages[1]);
            }
        }

        [Fact]
        public void FailedConnectionOffersToConnectAgain()
        {
            // With startServer false the first connection attempt fails, so the menu offers only
            // Connect and About.
            using (var harness = new AddInHarness(startServer: false))
            {
                WaitForMenu(harness, "Connect to Tallerel Booking", About);
                Assert.True(Item(harness, "Connect to Tallerel Booking").Enabled);

                // The server is started before Connect is executed, so the second attempt succeeds
                // and the full menu appears.
                harness.Server.Start();
                Item(harness, "Connect to Tallerel Booking").Execute();

                WaitForMenu(harness, ConnectedAndLoggedIn.Split('|'));
            }
        }

        [Fact]
        public void WindowsModeAsksForTheServerCredentialUntilOneIsAcceptedAndKeepsIt()
        {
            // AuthenticationMode is set to 2 in the handshake, which makes the add-in ask for the
            // server credential through DomainAuthDialog before it connects.
            using (var harness = new AddInHarness(seed => seed["Settings"]["Handshake"]["AuthenticationMode"] = 2))
            {
                // The first dialog gets a user name and a password the server rejects. While the
                // login is still pending, the menu shows only Connecting and About.
                var first = Answer(null, "ann.lee", "wrong");
                Assert.Equal("Tallerel Security", first.Text);
                Assert.Equal(new[] { "Connecting to Tallerel Booking", About }, harness.VisibleMenuItems);
                // The second dialog must be a new instance. Its user name is left untouched, and
                // the assertion shows that it already holds the name typed in the first dialog.
                var second = Answer(first, null, "ann-pw");
                Assert.Equal("ann.lee", second.Username);

                WaitForMenu(harness, ConnectedAndLoggedIn.Split('|'));
                // Once the credential is accepted, both values are stored under this current-user
                // key and compared together.
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Tallerel\QuabeLio"))
                {
                    Assert.Equal(new object[] { "ann.lee", "ann-pw" }, new[] { key.GetValue("ServerUserName"), key.GetValue("ServerPassword") });
                }
            }
        }

        [Fact]
        public void SynchronizeSendsTheOwnersCalendarAndReportsTheResult()
        {
            // The mailbox holds one calendar item that carries GlobalId, under the given subject.
            using (var harness = new AddInHarness(mailbox: Mailbox("Quarterly review, moved")))
            {
                WaitForMenu(harness, ConnectedAndLoggedIn.Split('|'));
                Item(harness, "Synchronize").Execute();

                // Messages is read right after Execute without any waiting, so the result message
                // must already be there when Execute returns.
                Assert.Equal("Synchronization finished.", harness.Messages.Single());
                // The session is resolved from the add-in's container and asked for the meeting by
                // GlobalId, which shows that the new subject reached the server.
                var session = Tallerel.IoC.Resolve<ITallerelHttpSession>();
                Assert.Equal("Quarterly review, moved", session.GetMeetingInfoByOutlookAppointmentId(new AppointmentId { GlobalAppointmentId = GlobalId }).Subject);

                // With the server stopped, the next Synchronize fails, and the last message
                // reports that some appointments were not synchronized.
                harness.Server.Stop();
                Item(harness, "Synchronize").Execute();
                Assert.Equal("Some appointments could not be synchronized with Tallerel Booking.", harness.Messages.Last());
            }
        }

        /// <summary>
        /// With the connection module disabled too, the menu offers nothing but About and nothing
        /// asks for the login, so only the handshake itself tells the modules that the token has
        /// come.
        /// </summary>
        [Theory]
        [InlineData("{}", true)]
        [InlineData("{ DisabledModules: [ 'ConnectionModule', 'AppointmentModule', 'CalendarModule' ] }", false)]
        public void ModulesTheTokenDisablesStopRunning(string handshake, bool running)
        {
            // In the disabled case the menu is reduced to About, saving the item must leave the
            // server's subject as it was, and no command bar is added to a new inspector.
            using (var harness = new AddInHarness(seed => ((JObject)seed["Settings"]["Handshake"]).Merge(JObject.Parse(handshake)), mailbox: Mailbox("Quarterly review")))
            {
                WaitForMenu(harness, running ? ConnectedAndLoggedIn.Split('|') : new[] { About });
                var item = harness.Outlook.Session.GetDefaultFolder(9).Items.Item(1);
                // A fresh Guid in the subject makes it differ from anything the server held before
                // this run.
                item.Subject = "Quarterly review " + Guid.NewGuid();
                item.Save();
                // A fixed 1.5 s pause, rather than a poll, gives a running module time to push the
                // saved change before the server is asked.
                System.Threading.Thread.Sleep(1500);
                Assert.Equal(running ? item.Subject : "Quarterly review",
                    Tallerel.IoC.Resolve<ITallerelHttpSession>().GetMeetingInfoByOutlookAppointmentId(new AppointmentId { GlobalAppointmentId = GlobalId }).Subject);

                // Displaying a new item opens the single inspector whose command bars are checked
                // next.
                harness.Outlook.CreateItem(1).Display();
                Assert.Equal(running, HasBar(harness.Outlook.Inspectors.Cast<OutlookStandIn.Inspector>().Single().CommandBars, "Tallerel"));
            }
        }

        /// <summary>
        /// A mailbox whose calendar holds the seed's booked meeting, moved, under the given subject.
        /// </summary>
        private static string Mailbox(string subject)
        {
            // The JSON goes into a new temporary file, and the harness is given that file's path.
            var mailbox = Path.GetTempFileName();
            // The item's GlobalAppointmentID is GlobalId, so the lookups the tests make through
            // the session find this same meeting.
            File.WriteAllText(mailbox, new JObject
            {
                ["CalendarEntryID"] = "00112233445566778899AABBCCDDEEFF0011223344556677",
                ["Items"] = new JArray(new JObject
                {
                    ["EntryID"] = "00000000D2A3B4C5E6F70819203142536475869701000000000000000000000000",
                    ["GlobalAppointmentID"] = GlobalId,
                    ["Subject"] = subject,
                    ["Start"] = new DateTime(2026, 12, 16, 14, 0, 0),
                    ["End"] = new DateTime(2026, 12, 16, 15, 0, 0),
                    ["Organizer"] = "Ann Lee"
                })
            }.ToString());
            return mailbox;
        }

        private static bool HasBar(OutlookStandIn.CommandBars bars, string name)
        {
            // Item throws ArgumentException for a name it doesn't know, and that case is reported
            // as false.
            try
            {
                return bars.Item(name) != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static void WaitForMenu(AddInHarness harness, params string[] items)
        {
            try
            {
                // The menu is polled until its captions match the expected ones in order.
                AddInHarness.WaitFor(() => harness.VisibleMenuItems.SequenceEqual(items));
            }
            catch (TimeoutException)
            {
                // On timeout this assertion fails showing both caption lists, instead of just
                // reporting the bare timeout.
                Assert.Equal(items, harness.VisibleMenuItems);
            }
        }

        private static OutlookStandIn.CommandBarControl Item(AddInHarness harness, string caption)
        {
            // The menu is cast to a popup to reach its Controls, whose Item index starts at 1,
            // hence Range(1, Count).
            var controls = ((OutlookStandIn.CommandBarPopup)harness.Menu).Controls;
            // Single throws if no caption matches or if two controls share it.
            return Enumerable.Range(1, controls.Count).Select(controls.Item).Single(x => x.Caption == caption);
        }

        /// <summary>
        /// Waits for a credentials dialog other than the previous one, fills what is given and
        /// presses OK.
        /// </summary>
        private static DomainAuthDialog Answer(DomainAuthDialog previous, string userName, string password)
        {
            DomainAuthDialog dialog = null;
            // Leaving out the previous dialog means a second call never returns the first dialog
            // while it is still visible. The assignment inside the lambda keeps the dialog that
            // was found.
            AddInHarness.WaitFor(() => (dialog = Application.OpenForms.OfType<DomainAuthDialog>().FirstOrDefault(x => x != previous && x.Visible)) != null);
            // Invoke runs the edits and the click on the dialog's own UI thread, because WinForms
            // controls may only be used from the thread that created them.
            dialog.Invoke(new Action(() =>
            {
                // A null user name leaves the field as the dialog shows it, while the password is
                // always set.
                if (userName != null) dialog.Username = userName;
                dialog.Password = password;
                ((Button)dialog.AcceptButton).PerformClick();
            }));
            // The dialog is returned so the next call can skip it and the test can read what it
            // holds.
            return dialog;
        }
    }
}
