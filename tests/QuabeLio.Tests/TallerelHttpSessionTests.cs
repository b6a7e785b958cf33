/*
 * Tests TallerelHttpSession against TestServer, a local HttpListener that records every request
 * and answers each one with whatever the test's Answer function returns. The constructor points
 * the settings at the server, stores a password for the distinguished name, installs those
 * settings as the global ApplicationSettings.SettingsProvider, and builds the session with
 * matching credentials and a fixed user agent. xUnit builds a new instance for each test, so each
 * test gets its own server and session, and Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using QuabeLio.Net;
using QuabeLio.Security;
using Xunit;

namespace QuabeLio.Tests
{
    public class TallerelHttpSessionTests : IDisposable
    {
        /// <summary>
        /// The session is expected to send this string unchanged, and the retried request checks
        /// it.
        /// </summary>
        private const string UserAgent = "Outlook (PNBUID: /o=Org/cn=ann; PNBATTR: ASM QuabeLio)";

        private readonly TestServer _server = new TestServer();
        private readonly TallerelHttpSession _session;

        public TallerelHttpSessionTests()
        {
            var settings = new RegistryApplicationSettings { SiteUrl = _server.BaseUrl };
            // The non-ASCII password checks that the Authenticate body comes out as
            // "password=sécret" once it is URL-decoded.
            settings.SetPasswordForDistinguishedName("/o=Org/cn=ann", "sécret");
            // This is static state, so it holds for every session created after this point, not
            // just the one below.
            ApplicationSettings.SettingsProvider = settings;
            _session = new TallerelHttpSession(new QuabeLioCredentials("/o=Org/cn=ann", settings), UserAgent);
        }

        [Fact]
        public void UnauthorizedRequestLogsInOnceAndIsRetriedWithTheSessionCookie()
        {
            // Authenticate succeeds with "-200" only for the right password. Every other call
            // answers "42" only when the auth cookie is "ok", and gets 401 otherwise, so the first
            // call fails and forces a login.
            _server.Answer = r =>
                r.Path.EndsWith("/Authenticate") ? (WebUtility.UrlDecode(r.Body) == "password=sécret" ? "-200" : null)
                : r.Cookie == "ok" ? "42" : null;

            Assert.Equal(42, _session.GetUserIdByDistinguishedName("/o=Org/cn=bob"));

            // The order shows that exactly one login happened between the refused call and its
            // retry.
            Assert.Equal(new[] { "GetUserIdByDistinguishedName", "Authenticate", "GetUserIdByDistinguishedName" },
                _server.Requests.Select(r => r.Path.Substring(r.Path.LastIndexOf('/') + 1)));
            var retry = _server.Requests[2];
            Assert.Equal("POST", retry.Method);
            Assert.Equal("/Booking.NET/OutlookService.mvc/GetUserIdByDistinguishedName", retry.Path);
            // The body is URL-decoded first, so the check doesn't depend on how the slashes were
            // escaped.
            Assert.Equal("distinguishedName=/o=Org/cn=bob", WebUtility.UrlDecode(retry.Body));
            Assert.Equal("application/x-www-form-urlencoded", retry.ContentType);
            Assert.Equal(UserAgent, retry.UserAgent);
            Assert.Equal("ok", retry.Cookie);
            Assert.True(_session.IsLoggedIn);
            Assert.False(_session.Result.HasError);
        }

        [Fact]
        public void ResourceListIsPostedAsFormAndItsJsonAnswerDecoded()
        {
            // This answer never returns null, so no request is refused and no login happens, which
            // is why IsLoggedIn stays false.
            _server.Answer = r => "[{\"Id\":12,\"Name\":\"Room A\",\"Available\":true,\"Capacity\":8,\"ResourceType\":\"Rooms\"," +
                                  "\"ExchangeEmailAddress\":\"room.a@example.test\",\"ExchangeEmailAliases\":[\"a@example.test\"]}]";

            var resources = _session.GetResources(new DateTime(2025, 3, 4, 10, 0, 0), new DateTime(2025, 3, 4, 11, 30, 0), 7);

            var request = _server.Requests.Single();
            Assert.Equal("/Booking.NET/OutlookService.mvc/GetResourceList", request.Path);
            // Both times are sent in sortable form without a zone, followed by the owner id.
            Assert.Equal("from=2025-03-04T10:00:00&to=2025-03-04T11:30:00&ownerId=7", WebUtility.UrlDecode(request.Body));
            var room = resources.Single();
            Assert.Equal(12, room.Id);
            Assert.Equal("Room A", room.Name);
            Assert.True(room.Available);
            Assert.Equal(8, room.Capacity);
            Assert.Equal("Rooms", room.ResourceType);
            // An alias is matched even when it differs in case from the one the server listed.
            Assert.True(room.IsExchangeAlias("A@example.test"));
            Assert.False(_session.IsLoggedIn);
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private class Recorded
        {
            /// <summary>
            /// Cookie holds the value of the auth cookie, or null when the request carried none.
            /// </summary>
            public string Method, Path, Body, ContentType, UserAgent, Cookie;
        }

        /// <summary>
        /// Records every request and answers 200 with the text Answer returns, or 401 for null.
        /// Authenticate's success sets the cookie auth=ok.
        /// </summary>
        private class TestServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly List<Recorded> Requests = new List<Recorded>();
            public Func<Recorded, string> Answer;
            public readonly string BaseUrl;

            public TestServer()
            {
                // Binding to port 0 lets the system pick a free port. The probe is stopped at once
                // so the HttpListener can take that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                // A background thread doesn't keep the test process alive after the tests end.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives, and it throws once the
                        // listener is closed, which ends the loop.
                        var context = _listener.GetContext();
                        var request = context.Request;
                        var cookie = request.Cookies["auth"];
                        var recorded = new Recorded
                        {
                            Method = request.HttpMethod,
                            Path = request.Url.AbsolutePath,
                            Body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd(),
                            ContentType = request.ContentType,
                            UserAgent = request.UserAgent,
                            Cookie = cookie == null ? null : cookie.Value
                        };
                        // The lock guards the list while this thread adds to it.
                        lock (Requests) Requests.Add(recorded);

                        var text = Answer(recorded);
                        // A null answer becomes a 401 with an empty body, and any text becomes a
                        // 200 carrying that text.
                        context.Response.StatusCode = text == null ? 401 : 200;
                        // The cookie is set only on a successful Authenticate, and with Path=/ it
                        // goes with every later request to the server.
                        if (text != null && recorded.Path.EndsWith("/Authenticate"))
                            context.Response.AppendHeader("Set-Cookie", "auth=ok; Path=/");
                        var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Close sends the response and frees the context before the next
                        // GetContext.
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }

            public void Dispose()
            {
                // Closing the listener makes the blocked GetContext throw, which stops the serving
                // thread.
                _listener.Close();
            }
        }
    }
}
