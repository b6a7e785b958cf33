/*
 * Runs the browser scenarios from BrowserScenarioFactory against an in-process booking server,
 * with TestBrowser put in place of the real browser through reflection. Each test builds a
 * scenario, attaches a TestBrowser and calls Execute, then checks the navigation the scenario
 * asked for. The test then plays page loads through Load, which raises DocumentCompleted so the
 * scenario reacts as it would to real pages. Finally it checks IsCompleted, WasSuccessful and
 * whatever data the scenario kept. The constructor stores an empty password in settings that the
 * session also uses, so any test that needs a login stores ann-pw first. PersonName parsing and
 * ProcessingDialog timing are checked here too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using QuabeLio.Descriptors;
using QuabeLio.Net;
using QuabeLio.Security;
using QuabeLio.UI;
using QuabeLio.Web;
using Tallerel.Interchange;
using Tallerel.Net;
using Tallerel.Serialization;
using Xunit;
using BookingServer = QuabeLio.Server.BookingServer;

namespace QuabeLio.Tests
{
    /// <summary>
    /// The browser scenarios driven through IWebBrowser: a test double stands in for the browser
    /// and loads the pages a booking server would lead to. The session is the add-in's own,
    /// talking to the booking server stand-in.
    /// </summary>
    public class BrowserScenarioTests : IDisposable
    {
        private const string AnnDistinguishedName = "/o=Example/ou=First Administrative Group/cn=Recipients/cn=ann.lee";

        private readonly BookingServer _server;
        private readonly RegistryApplicationSettings _settings;
        private readonly TallerelHttpSession _session;

        public BrowserScenarioTests()
        {
            // Port 0 makes the operating system pick a free port, and the listener is stopped at
            // once so the server can bind that number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _settings = new RegistryApplicationSettings { SiteUrl = "http://127.0.0.1:" + port + "/" };
            // Each test starts with an empty password. Tests that need a login store ann-pw
            // themselves, and the forms login test checks that the page writes it.
            _settings.SetPasswordForDistinguishedName(AnnDistinguishedName, "");
            // The static provider and _settings are the same object, so a password written through
            // _settings is what the session's credentials see.
            ApplicationSettings.SettingsProvider = _settings;
            _server = new BookingServer(port, Path.Combine(Path.GetDirectoryName(typeof(BookingServer).Assembly.Location), "seed.json"));
            _server.Start();
            _session = new TallerelHttpSession(new QuabeLioCredentials(AnnDistinguishedName, _settings),
                "Outlook (PNBUID: " + AnnDistinguishedName + "; PNBATTR: ASM QuabeLio,AV 1.0.0.0)");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public void FormsLoginStoresThePasswordPostedByTheLoginPageForTheSessionToLogInWith()
        {
            using (new OutlookContext(new FrameworkTests.TestAddIn()))
            {
                var scenario = BrowserScenarioFactory.FormsLoginScenario(_session);
                var browser = Attach(scenario);
                scenario.Execute();

                // The login page URL carries the distinguished name in its query, path-encoded.
                var loginPage = Site("Booking.NET/Outlook.mvc/FormsLogin?distinguishedName=" + Tallerel.Utils.UrlEncoder.PathEncode(AnnDistinguishedName));
                Assert.Equal(new[] { "GET " + loginPage }, browser.Navigations);
                Assert.False(browser.IsBrowsing);
                // Page script reaches the error handler alone; a blank page on the way shows no browsing.
                Assert.Equal(new[] { "errorHandler" }, ((IReflect)browser.ObjectForScripting).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name));
                // A blank page does not count as browsing, but the login page does, and loading it
                // still leaves the scenario incomplete.
                browser.Load("about:blank");
                Assert.False(browser.IsBrowsing);
                browser.Load(loginPage);
                Assert.False(scenario.IsCompleted);
                Assert.True(browser.IsBrowsing);

                // The user submits the page's form; the server answers with the close page.
                var form = new FormHttpPostData();
                form.Add("distinguishedName", AnnDistinguishedName);
                form.Add("Password", "ann-pw");
                // TryGetFormValue reads PostData, so the form set here is what the scenario finds
                // when the close page loads.
                browser.PostData = form;
                browser.Load(Site("Booking.NET/Outlook.mvc/Close"));

                // Here the close page ends the scenario without success, yet the password from the
                // form has been stored, and the session logs in with it.
                Assert.True(scenario.IsCompleted);
                Assert.False(scenario.WasSuccessful);
                Assert.Equal("ann-pw", _settings.GetPasswordForDistinguishedName(AnnDistinguishedName));
                Assert.True(_session.Login());
            }
        }

        [Fact]
        public void SettingsOpensTheProfileWithTheSessionCookiesAndEndsOnTheClosePage()
        {
            _settings.SetPasswordForDistinguishedName(AnnDistinguishedName, "ann-pw");
            // The login gives the session the cookie that the settings scenario hands on to the
            // browser.
            Assert.True(_session.Login());

            var scenario = BrowserScenarioFactory.SettingsBrowserScenario(_session);
            var browser = Attach(scenario);
            scenario.Execute();

            // Before navigating, the scenario copies exactly one cookie, the session's auth
            // cookie, into the browser.
            Assert.Equal(".ASPXAUTHOutlook", browser.Cookies.Single().Name);
            Assert.Equal(new[] { "GET " + Site("Booking.NET/UserProfile.mvc/ShowProfileFrame") }, browser.Navigations);
            // Reloading the profile frame, even twice, does not end the scenario. Only the close
            // page does, and in this scenario it counts as success.
            browser.Load(Site("Booking.NET/UserProfile.mvc/ShowProfileFrame"));
            browser.Load(Site("Booking.NET/UserProfile.mvc/ShowProfileFrame"));
            Assert.False(scenario.IsCompleted);
            browser.Load(Site("Booking.NET/Outlook.mvc/Close"));
            Assert.True(scenario.IsCompleted);
            Assert.True(scenario.WasSuccessful);
        }

        [Fact]
        public void CreateWorkflowPostsTheModelAndKeepsTheMeetingOfTheFinalizedPage()
        {
            _settings.SetPasswordForDistinguishedName(AnnDistinguishedName, "ann-pw");
            // The asserts below show where the arguments land in the posted model: BookedRooms
            // "11", LocationId "1", and OwnerId and ContactId both 1.
            var scenario = BrowserScenarioFactory.CreateWorkflowScenario(_session, Appointment(), 1, "11", "1");
            var browser = Attach(scenario);
            scenario.Execute();

            Assert.Equal(new[] { "POST " + Site("Booking.NET/Outlook.mvc/NewWorkflow") }, browser.Navigations);
            // Only the media type is compared, taking the text before any ";" parameter.
            Assert.Equal("application/json", browser.PostData.ContentType.Split(';')[0]);
            var model = Serializer.JsonDeserialize<CreateNewOutlookWorkflowModel>(Encoding.UTF8.GetString(browser.PostData.GetBytes()));
            Assert.Equal("Team", model.Appointment.Definition.Subject);
            Assert.Equal(1, model.OwnerId);
            Assert.Equal(1, model.ContactId);
            Assert.Equal("11", model.BookedRooms);
            Assert.Equal("1", model.LocationId);

            // Loading the workflow page itself does not complete the scenario.
            browser.Load(Site("Booking.NET/Outlook.mvc/NewWorkflow"));
            Assert.False(scenario.IsCompleted);

            // A booking line opens in a popup of its own, which ends on a close page.
            var popup = scenario.OnPopupOpened(new Uri(Site("Booking.NET/BookingCartComponent.mvc/Edit?bookingId=7")));
            // A URL that is not a booking line edit page gets null, meaning no popup scenario is
            // made for it.
            Assert.Null(scenario.OnPopupOpened(new Uri(Site("Booking.NET/Help.mvc"))));
            // The popup scenario gets its own TestBrowser and is completed on its own, apart from
            // the main scenario.
            var popupBrowser = Attach(popup);
            popup.Execute();
            Assert.Equal(new[] { "GET " + Site("Booking.NET/BookingCartComponent.mvc/Edit?bookingId=7") }, popupBrowser.Navigations);
            popupBrowser.Load(Site("Booking.NET/BookingCartComponent.mvc/Edit?bookingId=7"));
            Assert.False(popup.IsCompleted);
            popupBrowser.Load(Site("Booking.NET/BookingLine.mvc/ClosePage"));
            Assert.True(popup.IsCompleted && popup.WasSuccessful);

            // The finalized page's CompletionData element holds this MeetingDescription as JSON.
            var booked = new MeetingDescription
            {
                Subject = "Team",
                Location = "Headquarters",
                BookingInfo = new List<BookingDescription> { new BookingDescription { Id = 7, Name = "Room Alder", Quantity = 1 } }
            };
            // After the URL, Load's arguments alternate element id and value, so CompletionData
            // and Message become page elements that the scenario reads.
            browser.Load(Site("Booking.NET/Finalization.mvc/Finalized?meetingId=102"),
                "CompletionData", Serializer.JsonSerialize(booked), "Message", " Room Alder was booked. ");

            Assert.True(scenario.IsCompleted);
            Assert.True(scenario.WasSuccessful);
            MeetingDescription meeting;
            // TryGetData returns the CompletionData element deserialized back into a
            // MeetingDescription.
            Assert.True(scenario.TryGetData("CompletionData", out meeting));
            Assert.Equal("Headquarters", meeting.Location);
            Assert.Equal("Room Alder", meeting.BookingInfo.Single().Name);
            string message;
            Assert.True(scenario.TryGetData("Message", out message));
            // The message comes back trimmed of the spaces it had on the page.
            Assert.Equal("Room Alder was booked.", message);
        }

        [Fact]
        public void ResumeWorkflowPostsTheAppointmentAndLeavesTheMeetingToTheServerWhenThePageHasNone()
        {
            var cancelled = BrowserScenarioFactory.ResumeWorkflowScenario(_session, Appointment());
            var browser = Attach(cancelled);
            cancelled.Execute();

            // Resume posts to its own endpoint, and the body is the appointment descriptor itself
            // rather than a workflow model.
            Assert.Equal(new[] { "POST " + Site("Booking.NET/Outlook.mvc/ResumeWorkflow") }, browser.Navigations);
            var posted = Serializer.JsonDeserialize<AppointmentDescriptor>(Encoding.UTF8.GetString(browser.PostData.GetBytes()));
            Assert.Equal("Team", posted.Definition.Subject);

            browser.Load(Site("Booking.NET/Outlook.mvc/ResumeWorkflow"));
            browser.Load(Site("Booking.NET/Outlook.mvc/Close"));
            MeetingDescription meeting;
            string message;
            // The close page cancels the resume: the scenario completes, without success, and
            // keeps no data.
            Assert.True(cancelled.IsCompleted);
            Assert.False(cancelled.WasSuccessful);
            Assert.False(cancelled.TryGetData("CompletionData", out meeting));
            Assert.False(cancelled.TryGetData("Message", out message));

            // A second scenario shows what happens when the finalized page carries data that
            // cannot be read.
            var unreadable = BrowserScenarioFactory.ResumeWorkflowScenario(_session, Appointment());
            browser = Attach(unreadable);
            unreadable.Execute();
            // The finalized page here has no meeting id, malformed JSON and a message of only
            // spaces.
            browser.Load(Site("Booking.NET/Finalization.mvc/Finalized"), "CompletionData", "{not json", "Message", "  ");
            // The scenario still succeeds, but the bad JSON and the blank message produce no data.
            Assert.True(unreadable.WasSuccessful);
            Assert.False(unreadable.TryGetData("CompletionData", out meeting));
            Assert.False(unreadable.TryGetData("Message", out message));
        }

        [Fact]
        public void CreateUserPostsTheProfileAndFillsInTheNameOnlyWhenTheDisplayNameHasOne()
        {
            PersonName name;
            // The asserts show the parsing rules. In "Ann-Marie van Lee" the last word is the last
            // name, the rest is the first name, and the initials come from each hyphen or space
            // part (AMVL). "Lee, Ann (Sales)" is read last name first, with the bracketed part
            // dropped. A single word, or null, does not parse.
            Assert.True(PersonName.TryParse("Ann-Marie van Lee", out name));
            Assert.Equal(new[] { "Ann-Marie van", "Lee", "AMVL" }, new[] { name.FirstName, name.LastName, name.InitialsString });
            Assert.True(PersonName.TryParse("Lee, Ann (Sales)", out name));
            Assert.Equal(new[] { "Ann", "Lee", "AL" }, new[] { name.FirstName, name.LastName, name.InitialsString });
            Assert.False(PersonName.TryParse("Reception", out name));
            Assert.False(PersonName.TryParse(null, out name));

            var scenario = BrowserScenarioFactory.CreateUserScenario(_session, "Ann Lee", "ann.lee@example.test");
            var browser = Attach(scenario);
            scenario.Execute();

            Assert.Equal(new[] { "POST " + Site("Booking.NET/Outlook.mvc/NewAccount") }, browser.Navigations);
            string value;
            // Form values come from the URL-encoded post body that the double kept.
            Assert.True(browser.TryGetFormValue("displayName", out value) && value == "Ann Lee");
            Assert.True(browser.TryGetFormValue("distinguishedName", out value) && value == AnnDistinguishedName);

            // HtmlElement exists only inside a real browser, so the double answers null and the
            // form fill stops at the first element it asks for.
            Assert.Throws<NullReferenceException>(() => browser.Load(Site("Booking.NET/Outlook.mvc/NewAccount")));
            // With a parseable display name, the form fill starts at the first-name field.
            Assert.Equal(new[] { "AppUser.firstname" }, browser.ElementIdsAsked);
            // Loading the login page then completes the scenario successfully.
            browser.Load(Site("Booking.NET/Login.mvc"));
            Assert.True(scenario.IsCompleted && scenario.WasSuccessful);

            var unnamed = BrowserScenarioFactory.CreateUserScenario(_session, "Reception", "reception@example.test");
            browser = Attach(unnamed);
            unnamed.Execute();
            Assert.Throws<NullReferenceException>(() => browser.Load(Site("Booking.NET/Outlook.mvc/NewAccount")));
            // When the display name does not parse, the fill starts at the email field and skips
            // the name fields.
            Assert.Equal(new[] { "AppUser.email" }, browser.ElementIdsAsked);
            // Loading the meeting list page also completes the scenario.
            browser.Load(Site("Booking.NET/Reservation.mvc/MeetingList"));
            Assert.True(unnamed.IsCompleted);
        }

        [Fact]
        public void ProcessingDialogShowsTheLiveStatusForTheMinimumTimeAndRethrowsTheWorksException()
        {
            var stopwatch = Stopwatch.StartNew();
            // The work sets StatusMessage from "Step 1" to "Step 2" and then throws at once.
            var dialog = new ProcessingDialog(d =>
            {
                d.StatusMessage = "Step 2";
                throw new InvalidOperationException("server down");
            }) { MinimumDisplayTimeMilliseconds = 400, StatusMessage = "Step 1" };

            // ShowDialog with no owner hands the work's exception back to the caller, message
            // unchanged.
            var error = Assert.Throws<InvalidOperationException>(() => dialog.ShowDialog(null));
            Assert.Equal("server down", error.Message);
            // Even though the work fails at once, the dialog stays up for at least its 400 ms
            // minimum.
            Assert.True(stopwatch.ElapsedMilliseconds >= 400);
            Assert.Equal("Step 2", dialog.StatusMessage);
            // After rethrowing, the dialog is hidden but keeps the last status the work set.
            Assert.False(dialog.Visible);
            dialog.Dispose();
        }

        private string Site(string path)
        {
            // SiteUrl ends in "/", so every path passed here starts without one.
            return _settings.SiteUrl + path;
        }

        internal static TestBrowser Attach(BrowserScenario scenario)
        {
            var browser = new TestBrowser();
            // Browser is a non-public instance property of BrowserScenario, so it is set by
            // reflection. Every test does this before Execute, which navigates through it.
            typeof(BrowserScenario).GetProperty("Browser", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scenario, browser);
            return browser;
        }

        private static AppointmentDescriptor Appointment()
        {
            var ann = new ParticipantDescriptor { Firstname = "Ann", Lastname = "Lee", SmtpAddress = "ann.lee@example.test", ExchangeAddress = AnnDistinguishedName, ResponseType = ParticipantResponseType.Organizer };
            var start = new DateTime(2026, 12, 17, 10, 0, 0);
            return new AppointmentDescriptor
            {
                Id = new AppointmentId { ApplicationGuid = Guid.NewGuid(), EntryId = "00AA", GlobalAppointmentId = "040000AA" },
                Definition = new AppointmentDefinition
                {
                    Subject = "Team",
                    Period = new DateTimeRangeWithZone(start, start.AddHours(1), TimeZoneInfoHelper.Local),
                    Participants = new[] { ann },
                    IsPublic = true
                },
                Owner = ann,
                ParentEntryId = "Calendar"
            };
        }

        /// <summary>
        /// Stands in for the browser: it records what the scenario asks of it, and Load raises
        /// DocumentCompleted for a page the server leads to, with the values of its elements.
        /// </summary>
        internal class TestBrowser : IWebBrowser, IWebBrowserDocument
        {
            /// <summary>
            /// Each Load replaces this dictionary, so element values from an earlier page are not
            /// kept.
            /// </summary>
            private Dictionary<string, string> _elements = new Dictionary<string, string>();
            /// <summary>
            /// Navigations records "GET url" or "POST url" in call order, which the tests compare
            /// as whole arrays.
            /// </summary>
            public readonly List<string> Navigations = new List<string>();
            public readonly List<Cookie> Cookies = new List<Cookie>();
            public readonly List<string> ElementIdsAsked = new List<string>();

            public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

            /// <summary>
            /// The double is its own document, so element and form lookups reach this same object.
            /// </summary>
            public IWebBrowserDocument CurrentDocument { get { return this; } }
            public Uri Url { get; private set; }
            public string DocumentText { get; set; }
            public bool IsBrowsing { get; set; }
            public HttpPostData PostData { get; set; }
            public object ObjectForScripting { get; set; }

            public bool SetCookie(Cookie cookie)
            {
                // Every cookie is accepted and kept, so tests can inspect what the scenario set.
                Cookies.Add(cookie);
                return true;
            }

            public void NavigateTo(string urlString)
            {
                Navigations.Add("GET " + urlString);
            }

            public void NavigateTo(string urlString, HttpPostData postData)
            {
                Navigations.Add("POST " + urlString);
                // A POST also keeps its body, which later form-value and JSON checks read.
                PostData = postData;
            }

            public bool TryGetFormValue(string formKey, out string value)
            {
                value = null;
                // The body is split on "&" and "=" and each part URL-decoded. For "a=1&b=x%20y",
                // key b yields "x y". The first field whose key matches wins.
                var field = Encoding.UTF8.GetString(PostData.GetBytes()).Split('&')
                    .Select(f => f.Split('=').Select(WebUtility.UrlDecode).ToArray())
                    .FirstOrDefault(f => f[0] == formKey);
                // Returns true only when the key is present, and value stays null otherwise.
                return field != null && (value = field[1]) != null;
            }

            public bool TryGetPageElementValue(string elementId, out string value)
            {
                return _elements.TryGetValue(elementId, out value);
            }

            public HtmlElement GetElementById(string id)
            {
                // Records each id asked for, so a test can see where the form fill stopped.
                ElementIdsAsked.Add(id);
                return null;
            }

            public void Load(string url, params string[] elementIdsAndValues)
            {
                Url = new Uri(url);
                _elements = new Dictionary<string, string>();
                // The arguments come in id-value pairs, so an odd count throws when reading i + 1.
                // A repeated id keeps its last value.
                for (var i = 0; i < elementIdsAndValues.Length; i += 2)
                {
                    _elements[elementIdsAndValues[i]] = elementIdsAndValues[i + 1];
                }
                // DocumentCompleted is raised synchronously, so the scenario's handler runs before
                // Load returns and the asserts right after it see the effect. Every test calls
                // Execute before any Load.
                DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(Url));
            }
        }
    }
}
