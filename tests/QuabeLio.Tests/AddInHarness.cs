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
    /// stand-in run in-process on its seed (changed by the test where it asks), from settings that
    /// hold nothing but SiteUrl and Ann Lee's password, and closes every message box shown with
    /// Answer (Cancel unless the test sets it), keeping its text. The calendar starts empty or from a mailbox file.
    /// </summary>
    internal sealed class AddInHarness : IDisposable
    {
        public const string Dn = "/o=Example/ou=First Administrative Group/cn=Recipients/cn=";
        private const string SettingsKey = @"Software\Tallerel\QuabeLio";

        public readonly List<string> Messages = new List<string>();
        public System.Windows.Forms.DialogResult Answer = System.Windows.Forms.DialogResult.Cancel;
        public readonly OutlookApplication Outlook;
        public readonly object AddIn;
        public readonly BookingServer Server;
        private readonly Thread _messageBoxCloser;
        private volatile bool _disposed;

        public AddInHarness(Action<JObject> changeSeed = null, string siteUrl = null, string password = "ann-pw",
            bool startServer = true, string mailbox = null)
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            Server = StartServer(changeSeed, startServer);
            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                if (siteUrl != null) key.SetValue("SiteUrl", siteUrl);
                key.CreateSubKey("Passwords").SetValue(Dn + "ann.lee", password);
            }
            typeof(OutlookContextExtensions).GetField("_configuration", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

            _messageBoxCloser = new Thread(CloseMessageBoxes) { IsBackground = true };
            _messageBoxCloser.Start();
            Outlook = new OutlookApplication(mailbox, Dn + "ann.lee", "Ann Lee", "ann.lee@example.test");
            Outlook.AddContact("Room Alder", Dn + "room.alder");
            AddIn = OutlookStandIn.AddInHost.Start(Outlook, typeof(ThisAddIn).Assembly.Location);
        }

        /// <summary>
        /// Starts a booking server on its seed, changed by the caller, and points the add-in's
        /// SiteUrl at it.
        /// </summary>
        public BookingServer StartServer(Action<JObject> changeSeed, bool start = true)
        {
            var port = FreePort();
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(BookingServer).Assembly.Location), "seed.json")));
            // The update check reports at every start; only its own tests turn it on.
            seed["Settings"]["Handshake"]["DisabledModules"] = new JArray("UpdateModule");
            if (changeSeed != null) changeSeed(seed);
            var seedFile = Path.GetTempFileName();
            File.WriteAllText(seedFile, seed.ToString());
            var server = new BookingServer(port, seedFile);
            if (start) server.Start();
            Registry.SetValue(@"HKEY_CURRENT_USER\" + SettingsKey, "SiteUrl", "http://127.0.0.1:" + port);
            return server;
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
            Server.Dispose();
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
                    form.BeginInvoke(new Action(() => form.DialogResult = Answer));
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
