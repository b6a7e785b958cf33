using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using QuabeLio.Booking;
using OutlookApplication = OutlookStandIn.Application;
using BookingServer = QuabeLio.Server.BookingServer;

namespace QuabeLio.Tests
{
    /// <summary>
    /// Starts the add-in as Outlook does, on the Outlook stand-in, against the booking server
    /// stand-in run in-process on its seed (changed by the test where it asks), with the mailbox
    /// file the test gives, if any, and closes every message box the add-in shows, keeping its text.
    /// </summary>
    internal sealed class AddInHarness : IDisposable
    {
        public const string Dn = "/o=Example/ou=First Administrative Group/cn=Recipients/cn=";
        private const string SettingsKey = @"Software\Tallerel\QuabeLio";

        public readonly List<string> Messages = new List<string>();
        public readonly OutlookApplication Outlook;
        public readonly object AddIn;
        private readonly BookingServer _server;
        private readonly Thread _messageBoxCloser;
        private volatile bool _disposed;

        public AddInHarness(Action<JObject> changeSeed = null, string siteUrl = null, string password = "ann-pw", string mailbox = null)
        {
            var port = FreePort();
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(BookingServer).Assembly.Location), "seed.json")));
            if (changeSeed != null) changeSeed(seed);
            var seedFile = Path.GetTempFileName();
            File.WriteAllText(seedFile, seed.ToString());
            _server = new BookingServer(port, seedFile);
            _server.Start();

            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("SiteUrl", siteUrl ?? "http://127.0.0.1:" + port);
                key.CreateSubKey("Passwords").SetValue(Dn + "ann.lee", password);
            }
            typeof(OutlookContextExtensions).GetField("_configuration", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            _messageBoxCloser = new Thread(CloseMessageBoxes) { IsBackground = true };
            _messageBoxCloser.Start();
            Outlook = new OutlookApplication(mailbox, Dn + "ann.lee", "Ann Lee", "ann.lee@example.test");
            Outlook.AddContact("Room Alder", Dn + "room.alder");
            AddIn = OutlookStandIn.AddInHost.Start(Outlook, typeof(ThisAddIn).Assembly.Location);
        }

        public object Menu
        {
            get { return Outlook.ActiveExplorer().CommandBars.ActiveMenuBar.Controls.Item(1); }
        }

        /// <summary>
        /// The Tallerel menu's visible items, by caption.
        /// </summary>
        public string[] VisibleMenuItems
        {
            get
            {
                var controls = ((OutlookStandIn.CommandBarPopup)Menu).Controls;
                return Enumerable.Range(1, controls.Count).Select(controls.Item).Where(x => x.Visible).Select(x => x.Caption).ToArray();
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            OutlookStandIn.AddInHost.Stop(AddIn);
            _server.Dispose();
            _disposed = true;
        }

        private void CloseMessageBoxes()
        {
            var closed = new HashSet<System.Windows.Forms.Form>();
            while (!_disposed)
            {
                foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                {
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text == null || !closed.Add(form)) continue;
                    lock (Messages) Messages.Add((string)text.GetValue(form));
                    form.BeginInvoke(new Action(form.Close));
                }
                Thread.Sleep(50);
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
