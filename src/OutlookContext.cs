/*
 * Wraps an Outlook add-in, forwarding its version, connection mode, profile, UI factory and
 * services, and becomes the process-wide current context when constructed. It supplies an ID map
 * that is either injected statically or built as an in-memory dictionary mirrored to a file under
 * the user's application data. When that file cannot be opened, it is cleared and reopened, or
 * dropped in favour of memory alone. It also tracks open appointments by GUID, following their
 * activate and close events to know which one is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Tallerel;
using Tallerel.Collections;
using Tallerel.Utils;
using QuabeLio.Contexts;
using QuabeLio.Runtime;

namespace QuabeLio
{
    public class OutlookContext : OutlookContextBase, IOutlookContext
    {
        /// <summary>
        /// Overwritten by every constructor call, so it holds the most recently built context.
        /// </summary>
        private static IOutlookContext m_Current;

        private readonly IOutlookAddIn m_OutlookAddIn;
        private readonly ActiveAppointmentContexts m_ActiveAppointments = new ActiveAppointmentContexts();

        public static readonly object MarshalSyncRoot = new object();

        public static IOutlookContext Current
        {
            get { return m_Current; }
        }

        public OfficeVersion OfficeVersion
        {
            get { return AddInInfo.OutlookVersion.OfficeVersion; }
        }

        /// <summary>
        /// Read from the add-in on each access rather than cached.
        /// </summary>
        public ExchangeConnectionMode ExchangeConnectionMode
        {
            get { return m_OutlookAddIn.ExchangeConnectionMode; }
        }

        public AugmentedOutlookAddInInfo AddInInfo { get; private set; }

        public OutlookProfile CurrentProfile
        {
            get { return m_OutlookAddIn.CurrentProfile; }
        }

        /// <summary>
        /// Null when no appointment has been added, or when the active one has since been closed.
        /// </summary>
        public IAppointmentContext CurrentAppointmentContext
        {
            get { return m_ActiveAppointments.ActiveAppointmentContext; }
        }

        public OutlookUIFactory UIFactory
        {
            get { return m_OutlookAddIn.UIFactory; }
        }

        public CultureInfo CurrentCulture { get; private set; }

        /// <summary>
        /// Static, so it affects every later CreateIdMap call on any context; passing null brings
        /// back the file-backed fallback.
        /// </summary>
        public static void SetIdMap(IDictionary<string, string> idMap)
        {
            s_idMap = idMap;
        }

        /// <summary>
        /// Reads the add-in's non-public instance field "Application" by reflection and calls its
        /// ActiveWindow method late-bound. It returns null when there is no active window or when
        /// any step throws, which is logged.
        /// </summary>
        public IWin32Window OutlookWindow
        {
            get
            {
                try
                {
                    var application = m_OutlookAddIn
                        .GetType()
                        .InvokeMember(
                            "Application", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null,
                            m_OutlookAddIn, null);

                    var activeWindow = application.GetType()
                        .InvokeMember(
                            "ActiveWindow", BindingFlags.Instance | BindingFlags.InvokeMethod, null, application, null);

                    if (activeWindow != null)
                    {
                        return new OutlookWin32Window(activeWindow);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_579, "An error occurred while attempting to find the currently active Outlook window.", ex);
                }
                return null;
            }
        }


        private static IDictionary<string, string> s_idMap = null;

        /// <summary>
        /// The add-in must be stored before BuildAddInInfo, which reads CurrentProfile through it.
        /// Current is assigned last, so it is not replaced if building the info throws.
        /// </summary>
        public OutlookContext(IOutlookAddIn addin)
        {
            m_OutlookAddIn = addin;
            CurrentCulture = addin.CurrentCulture;

            AddInInfo = BuildAddInInfo();
            m_Current = this;
        }

        /// <summary>
        /// Without an injected map, each call creates a new IdDictionary, and each one opens the
        /// same file again.
        /// </summary>
        internal IDictionary<string, string> CreateIdMap()
        {
            return s_idMap ?? new IdDictionary();
        }


        #region IDBackup

        /// <summary>
        /// Serves all reads from the in-memory dictionary and sends each write to both memory and
        /// the backup. Backup failures are only logged, so memory stays the reference for the
        /// session.
        /// </summary>
        private class IdDictionary : DictionaryBase<string, string>
        {
            private readonly Dictionary<string, string> storage;
            private readonly BackUpStorage backupStorage;

            public IdDictionary()
            {
                // Roaming application data folder, so the file path is per user.
                var fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Tallerel\idmap.dat");

                // Create the storage as a PersistentDictionary
                PersistentDictionary persistentIdMap = null;
                try
                {
                    // The first attempt throws on failure, so the catch below can clear the file
                    // and retry once.
                    persistentIdMap = CreatePersistentDictionary(fileName, true);
                }
                catch (Exception ex)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_580, "An error occurred while attempting to create a PersistentDictionary.", ex);

                    Log.Info(UncategorizedLogEvents.Uncategorized_279, "Attempting to clear PersistentDictionary...");
                    if (PersistentDictionary.Clear(fileName))
                    {
                        Log.Info(UncategorizedLogEvents.Uncategorized_280, "PersistentDictionary was cleared successfully. Attempting to recreate...");
                        // The retry does not throw, and a null result leads to the in-memory
                        // fallback below.
                        persistentIdMap = CreatePersistentDictionary(fileName, false);
                        if (persistentIdMap != null)
                        {
                            Log.Info(UncategorizedLogEvents.Uncategorized_281, "PersistentDictionary was recreated successfully.");
                        }
                    }
                    else
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_581, "Clearing PersistentDictionary failed.");
                    }

                    if (persistentIdMap == null)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_582, "Gave up recreating a PersistentDictionary. Fallback to in-memory Dictionary.");
                    }
                }

                // Copy the data from the PersistentDictionary into the buffering in-memory Dictionary.
                if (persistentIdMap != null)
                {
                    // Loads the file's contents once. If copying fails, memory starts empty while
                    // writes still reach the file.
                    storage = CreateInMemoryDictionary(persistentIdMap);
                    backupStorage = new BackUpStorage(persistentIdMap);
                }
                else
                {
                    storage = new Dictionary<string, string>();
                    // With no file, the backup wraps the same dictionary as memory, so the data
                    // lasts only as long as the process.
                    backupStorage = new BackUpStorage(storage);
                }
            }

            public override void Clear()
            {
                backupStorage.Clear();
                storage.Clear();
            }

            /// <summary>
            /// The result reflects only the in-memory removal; a backup failure is just logged.
            /// </summary>
            public override bool Remove(string key)
            {
                // Remove from the backup storage
                backupStorage.Remove(key);

                // Remove from the buffering in-memory storage
                return storage.Remove(key);
            }

            /// <summary>
            /// The file is never consulted after construction.
            /// </summary>
            public override bool TryGetValue(string key, out string value)
            {
                return storage.TryGetValue(key, out value);
            }

            public override IEnumerator<KeyValuePair<string, string>> GetEnumerator()
            {
                return storage.GetEnumerator();
            }

            public override int Count
            {
                get { return storage.Count; }
            }

            public override string this[string key]
            {
                // A missing key throws KeyNotFoundException, as Dictionary does; use TryGetValue
                // to avoid it.
                get { return storage[key]; }
                set
                {
                    // Memory is updated first, so the value is readable even if the backup write
                    // then fails.
                    storage[key] = value;
                    backupStorage.Add(key, value);
                }
            }

            /// <summary>
            /// With throwOnError false, any failure to open becomes a null result.
            /// </summary>
            private static PersistentDictionary CreatePersistentDictionary(string fileName, bool throwOnError)
            {
                try
                {
                    return new PersistentDictionary(fileName);
                }
                catch (Exception)
                {
                    if (throwOnError)
                        throw;

                    return null;
                }
            }

            /// <summary>
            /// Any failure while copying, such as an error reading the file, yields an empty
            /// dictionary instead of an exception.
            /// </summary>
            private Dictionary<string, string> CreateInMemoryDictionary(PersistentDictionary persistentDictionary)
            {
                try
                {
                    return new Dictionary<string, string>(persistentDictionary);
                }
                catch (Exception ex)
                {
                    Log.Error(UncategorizedLogEvents.Uncategorized_583, "An error occurred while attempting to copy PersistentDictionary to mememory", ex);

                    return new Dictionary<string, string>();
                }
            }

            private class BackUpStorage
            {
                private readonly IDictionary<string, string> _storage;


                public BackUpStorage(IDictionary<string, string> storage)
                {
                    _storage = storage;
                }

                public void Add(string key, string value)
                {
                    Try(() => _storage[key] = value);
                }

                public void Remove(string key)
                {
                    Try(() => _storage.Remove(key));
                }

                public void Clear()
                {
                    Try(() => _storage.Clear());
                }

                /// <summary>
                /// Logs and swallows every exception, so callers cannot tell whether the backup
                /// write happened.
                /// </summary>
                private void Try(Action action)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_584, "An error occurred while accessing backup storage (PersistentDictionary)", e);
                    }
                }
            }
        }

        #endregion

        #region ActiveAppointmentContexts

        /// <summary>
        /// Keyed by ApplicationGuid. Every member locks on the instance, including the event
        /// handlers, which may run on other threads.
        /// </summary>
        private class ActiveAppointmentContexts : IEnumerable<AppointmentContext>
        {
            private readonly Dictionary<Guid, AppointmentContext> _items = new Dictionary<Guid, AppointmentContext>();

            private Guid? _activeAppointmentId;

            public AppointmentContext ActiveAppointmentContext
            {
                get
                {
                    lock (this)
                    {
                        // The closed handler does not reset the active id, so this check turns a
                        // closed appointment into null.
                        if (_activeAppointmentId.HasValue && _items.ContainsKey(_activeAppointmentId.Value))
                        {
                            return _items[_activeAppointmentId.Value];
                        }
                        return null;
                    }
                }
            }

            /// <summary>
            /// Adding a GUID that is already present replaces its stored context. The new item
            /// always becomes the active one.
            /// </summary>
            public AppointmentContext Add(OutlookAppointmentItem item)
            {
                lock (this)
                {
                    var context = new AppointmentContext(item);
                    _items[item.ApplicationGuid] = context;
                    _activeAppointmentId = item.ApplicationGuid;
                    item.Activated += HandleItemActivated;
                    item.Closed += HandleItemClosed;
                    return context;
                }
            }

            /// <summary>
            /// Sets the id even for a GUID that was never added; the getter's ContainsKey check
            /// covers that case.
            /// </summary>
            private void HandleItemActivated(object sender, AppointmentItemEventArgs e)
            {
                lock (this)
                {
                    _activeAppointmentId = e.AppointmentGuid;
                }
            }

            /// <summary>
            /// Unsubscribes through the stored context's appointment, then removes and disposes the
            /// context. An unknown GUID, or a second close of the same item, does nothing.
            /// </summary>
            private void HandleItemClosed(object sender, AppointmentItemEventArgs e)
            {
                lock (this)
                {
                    if (_items.ContainsKey(e.AppointmentGuid))
                    {
                        var context = _items[e.AppointmentGuid];
                        var appointmentItem = context.Appointment;
                        appointmentItem.Activated -= HandleItemActivated;
                        appointmentItem.Closed -= HandleItemClosed;
                        _items.Remove(e.AppointmentGuid);
                        context.Dispose();
                    }
                }
            }

            public IEnumerator<AppointmentContext> GetEnumerator()
            {
                lock (this)
                {
                    // Enumerates a copy taken under the lock, so an Add or Close during enumeration
                    // does not disturb it.
                    return _items.Values.ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        #endregion

        public IAppointmentContext AddAppointmentItem(OutlookAppointmentItem item)
        {
            return m_ActiveAppointments.Add(item);
        }

        public bool IsAppointmentOpen(Guid appointmentGuid)
        {
            // Runs over a locked snapshot, so it reflects the open set at the moment of the call.
            return m_ActiveAppointments.Any(appointmentContext => appointmentContext.Appointment.ApplicationGuid == appointmentGuid);
        }

        public OutlookAppointmentItem FindOpenAppointment(Func<OutlookAppointmentItem, bool> predicate)
        {
            // Applies the predicate to each open appointment in dictionary order. When several
            // match, the first in that order is returned and the case is logged.
            var appointments = m_ActiveAppointments.Select(appointmentContext => appointmentContext.Appointment).Where(predicate).ToList();
            if (appointments.Count > 1)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_277, "Found more than one opened appointments that matched the predicate. Returning the first");
            }
            return appointments.FirstOrDefault();
        }

        public T Resolve<T>()
        {
            return m_OutlookAddIn.Resolve<T>();
        }

        /// <summary>
        /// Disposes only the active appointment context; other tracked contexts are left untouched
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (CurrentAppointmentContext != null)
            {
                CurrentAppointmentContext.Dispose();
            }
            base.Dispose(disposing);
        }

        private AugmentedOutlookAddInInfo BuildAddInInfo()
        {
            var addinInfo = new AugmentedOutlookAddInInfo();

            var addinAssembly = m_OutlookAddIn.GetType().Assembly;
            addinInfo.AssemblyName = addinAssembly.GetName().Name;
            addinInfo.AssemblyVersion = addinAssembly.GetAssemblyVersion();
            addinInfo.ProductVersion = addinAssembly.GetProductVersion();

            // Version and bitness come from registry detection. A bitness mismatch with the
            // running process is only logged, and the registry result is still used.
            var officeVersionInfo = OfficeVersionInfo.DetermineOutlookVersion();

            var currentProcessBitness = Tallerel.Utils.OperatingSystem.GetProcessBitness();
            if (officeVersionInfo.Bitness != currentProcessBitness)
            {
                Log.Info(UncategorizedLogEvents.Uncategorized_278, "Office version detection via the registry determined this version of Outlook to be running as a " +
                    officeVersionInfo.Bitness + " process. However the process is: " + currentProcessBitness + ".");
            }

            // Combines the version the add-in reports with the one found in the registry.
            addinInfo.OutlookVersion = new OutlookVersion(m_OutlookAddIn.OutlookProductVersion,
                officeVersionInfo.ProductVersion);

            addinInfo.AddInProgramFolder = Path.GetDirectoryName(new Uri(addinAssembly.CodeBase).LocalPath);
            // The profile must be available by the time the context is constructed.
            addinInfo.UserDistinguishedName = CurrentProfile.UserDistinguishedName;
            addinInfo.UserEmailAddress = CurrentProfile.UserEmailAddress;
            return addinInfo;
        }
    }

    /// <summary>
    /// Adds typed access to the add-in that the base class holds only as IOutlookAddIn.
    /// </summary>
    public class OutlookContext<T> : OutlookContext, IOutlookContext<T>  where T : IOutlookAddIn
    {
        public OutlookContext(T addin) : base(addin)
        {
            // Assigned after the base constructor has set Current, so AddIn is still default while
            // the base constructor runs.
            AddIn = addin;
        }

        public T AddIn { get; private set; }
    }

}
