// Stand-in for Outlook, written from the add-in's calls: the program (command line, windows) and the
// host that starts and stops the add-in the way Outlook does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Win32;

namespace OutlookStandIn
{
    /// <summary>
    /// Starts the add-in as Outlook does: the registry values of a machine with Outlook and Internet
    /// Explorer (when missing), the add-in class QuabeLio.ThisAddIn, its Application field, its startup;
    /// and its shutdown. Usable in-process on an Application without windows.
    /// </summary>
    public static class AddInHost
    {
        public static object Start(Application application, string addInPath)
        {
            SetIfMissing(@"SOFTWARE\Microsoft\Internet Explorer", "svcVersion", "11.0.9600.0");
            SetIfMissing(@"SOFTWARE\Microsoft\Office\16.0\Outlook\InstallRoot", "Path", Path.GetDirectoryName(typeof(AddInHost).Assembly.Location));
            SetIfMissing(@"SOFTWARE\Microsoft\Office\16.0\Common\ProductVersion", "LastProduct", "16.0.4266.1001");
            // Like Outlook, the add-in's own folder is where its references are found.
            var folder = Path.GetDirectoryName(Path.GetFullPath(addInPath));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var path = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            // Unlike Outlook, which finds an add-in through its registry entry and manifest and
            // lets the Office runtime create it, this stub loads the file it is given and takes
            // the class by this one fixed name.
            var type = Assembly.LoadFrom(addInPath).GetType("QuabeLio.ThisAddIn", true);
            var addIn = Activator.CreateInstance(type);
            var field = type.GetField("Application", BindingFlags.Instance | BindingFlags.NonPublic);
            if (field == null) throw new MissingFieldException(type.FullName, "Application");
            field.SetValue(addIn, application);
            Invoke(addIn, "ThisAddIn_Startup");
            return addIn;
        }

        public static void Stop(object addIn)
        {
            Invoke(addIn, "ThisAddIn_Shutdown");
        }

        private static void SetIfMissing(string key, string name, string value)
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                if (registryKey.GetValue(name) == null) registryKey.SetValue(name, value);
            }
        }

        /// <summary>Calls handler(object sender, EventArgs e) with the add-in as sender; its own exception is rethrown.</summary>
        private static void Invoke(object addIn, string handler)
        {
            var method = addIn.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(object), typeof(EventArgs) }, null);
            if (method == null) throw new MissingMethodException(addIn.GetType().FullName, handler);
            try
            {
                method.Invoke(addIn, new[] { addIn, EventArgs.Empty });
            }
            catch (TargetInvocationException error)
            {
                ExceptionDispatchInfo.Capture(error.InnerException).Throw();
            }
        }
    }

    internal static class Program
    {
        private const string Usage = "OutlookStandIn.exe --mailbox FILE [--addin QuabeLio.dll] [--user-dn DN] [--user-name NAME] [--user-smtp ADDRESS] [--contact NAME=DN ...]";

        /// <summary>Opens the mailbox, shows the explorer, loads the add-in; on exit, the add-in's shutdown.</summary>
        [STAThread]
        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var contacts = new List<string[]>();
            for (var i = 0; i < args.Length; i += 2)
            {
                if (i + 1 == args.Length || !args[i].StartsWith("--")) return Fail(Usage);
                if (args[i] == "--contact") contacts.Add(args[i + 1].Split(new[] { '=' }, 2));
                else options[args[i]] = args[i + 1];
            }
            string mailbox, addInPath, dn, name, smtp;
            if (!options.TryGetValue("--mailbox", out mailbox)) return Fail(Usage);
            options.TryGetValue("--addin", out addInPath);
            if (!options.TryGetValue("--user-name", out name)) name = Environment.UserName;
            if (!options.TryGetValue("--user-dn", out dn)) dn = "/o=Organization/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=" + Environment.UserName;
            if (!options.TryGetValue("--user-smtp", out smtp)) smtp = Environment.UserName + "@localhost";

            var application = new Application(mailbox, dn, name, smtp);
            foreach (var contact in contacts)
            {
                if (contact.Length != 2) return Fail(Usage);
                application.AddContact(contact[0], contact[1]);
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            var form = new ExplorerForm(application);
            System.Windows.Forms.Application.ThreadException += (s, e) => form.Report(e.Exception.Message);
            object addIn = null;
            form.Shown += (s, e) =>
            {
                if (addInPath == null)
                {
                    form.Report("No add-in given.");
                    return;
                }
                try
                {
                    addIn = AddInHost.Start(application, addInPath);
                    form.Report("Add-in loaded: " + addInPath);
                }
                catch (Exception error)
                {
                    form.Report("The add-in " + addInPath + " could not be loaded: " + error.Message);
                    Console.Error.WriteLine("The add-in " + addInPath + " could not be loaded: " + error);
                }
            };
            System.Windows.Forms.Application.Run(form);
            if (addIn != null) AddInHost.Stop(addIn);
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 2;
        }
    }
}
