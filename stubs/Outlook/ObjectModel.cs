// Stand-in for Outlook, written from the add-in's calls: the application, the session, the calendar
// folder, the address book and the windows (explorer, inspectors) of Outlook's object model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace OutlookStandIn
{
    /// <summary>
    /// Outlook's Application: the root of the object model over one mailbox whose calendar is kept
    /// in a JSON file. Usable without any window; events are raised on the caller's thread.
    /// </summary>
    public class Application
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented
        };

        internal readonly object Sync = new object();
        internal readonly AddressEntry User;
        internal readonly OutlookTimeZone TimeZone = new OutlookTimeZone();
        private readonly string _mailboxFile;
        private readonly List<AddressEntry> _addressBook = new List<AddressEntry>();
        private readonly NameSpace _session;
        private readonly Inspectors _inspectors;
        private readonly Explorer _explorer;
        private bool _quit;

        /// <summary>Opens (or creates) the mailbox file of the given user; a null file keeps the calendar in memory.</summary>
        public Application(string mailboxFile, string userDn, string userName, string userSmtp)
        {
            _mailboxFile = mailboxFile;
            User = new AddressEntry(userName, userDn, userSmtp);
            _addressBook.Add(User);
            _inspectors = new Inspectors(this);
            _explorer = new Explorer(this);
            var mailbox = mailboxFile != null && File.Exists(mailboxFile)
                ? JsonConvert.DeserializeObject<MailboxData>(File.ReadAllText(mailboxFile), Json)
                : new MailboxData { CalendarEntryID = NewHex(24) };
            _session = new NameSpace(this, new Folder(this, mailbox.CalendarEntryID));
            foreach (var data in mailbox.Items)
            {
                Calendar.Items.Load(new AppointmentItem(this, data));
            }
            Persist();
        }

        /// <summary>Raised by Quit, after the explorer's Close: the program ends its message loop.</summary>
        internal event Action Quitting;

        public string Version { get { return "16.0.0.0"; } }

        public NameSpace Session { get { return _session; } }

        public Inspectors Inspectors { get { return _inspectors; } }

        internal Folder Calendar { get { return _session.GetDefaultFolder(9); } }

        public NameSpace GetNamespace(string type)
        {
            if (type != "MAPI") throw new ArgumentException("Unknown namespace type " + type);
            return _session;
        }

        public Explorer ActiveExplorer()
        {
            return _explorer;
        }

        /// <summary>olAppointmentItem (1) only: a new, unsaved appointment of the calendar.</summary>
        public AppointmentItem CreateItem(int itemType)
        {
            if (itemType != 1) throw new ArgumentException("Only appointment items (1) can be created here");
            return new AppointmentItem(this);
        }

        /// <summary>Closes the open items (asking whether to save their changes), the explorer, then ends the program.</summary>
        public void Quit()
        {
            lock (Sync)
            {
                if (_quit) return;
                _quit = true;
            }
            foreach (Inspector inspector in _inspectors)
            {
                inspector.Close(2);
            }
            _explorer.RaiseClose();
            Quitting?.Invoke();
        }

        /// <summary>Adds an Exchange mailbox to the address book (e.g. a resource mailbox of the booking server).</summary>
        public void AddContact(string name, string distinguishedName)
        {
            var cn = distinguishedName.Substring(distinguishedName.LastIndexOf("cn=", StringComparison.OrdinalIgnoreCase) + 3);
            lock (Sync) _addressBook.Add(new AddressEntry(name, distinguishedName, cn + "@" + Domain));
        }

        private string Domain { get { return User.Smtp.Substring(User.Smtp.IndexOf('@') + 1); } }

        /// <summary>An address book entry by name, DN or SMTP address; an unknown name gets an SMTP address.</summary>
        internal AddressEntry Resolve(string name)
        {
            lock (Sync)
            {
                var entry = _addressBook.FirstOrDefault(e => new[] { e.Name, e.Address, e.Smtp }.Contains(name, StringComparer.OrdinalIgnoreCase));
                if (entry != null) return entry;
            }
            var smtp = name.Contains("@") ? name : Regex.Replace(name, "[^A-Za-z0-9.]", "").ToLowerInvariant() + "@" + Domain;
            return new AddressEntry(name, smtp, smtp, "SMTP");
        }

        /// <summary>Writes every saved item to the mailbox file.</summary>
        internal void Persist()
        {
            if (_mailboxFile == null) return;
            lock (Sync)
            {
                var data = new MailboxData { CalendarEntryID = Calendar.EntryID, Items = Calendar.Items.SavedData() };
                File.WriteAllText(_mailboxFile, JsonConvert.SerializeObject(data, Json));
            }
        }

        internal static string NewHex(int bytes)
        {
            var buffer = new byte[bytes];
            new Random(Guid.NewGuid().GetHashCode()).NextBytes(buffer);
            return Hex(buffer);
        }

        internal static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        internal static byte[] FromHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private class MailboxData
        {
            public string CalendarEntryID;
            public List<ItemData> Items = new List<ItemData>();
        }
    }

    /// <summary>Outlook's NameSpace ("MAPI"): the current user, the profile and the default calendar.</summary>
    public class NameSpace
    {
        private readonly Folder _calendar;
        private readonly Recipient _currentUser;

        internal NameSpace(Application application, Folder calendar)
        {
            _calendar = calendar;
            _currentUser = new Recipient(application.User);
            ExchangeConnectionMode = 700;
        }

        public Recipient CurrentUser { get { return _currentUser; } }

        public string CurrentProfileName { get { return "Outlook"; } }

        /// <summary>OlExchangeConnectionMode; 700 (cached, connected) unless changed (e.g. 400 offline).</summary>
        public int ExchangeConnectionMode { get; set; }

        /// <summary>olFolderCalendar (9) only.</summary>
        public Folder GetDefaultFolder(int folderType)
        {
            if (folderType != 9) throw new ArgumentException("Only the calendar folder (9) exists here");
            return _calendar;
        }
    }

    /// <summary>Outlook's calendar Folder of the user's Exchange mailbox.</summary>
    public class Folder
    {
        internal readonly byte[] StoreEntryId;
        private readonly string _entryId;
        private readonly Items _items;

        internal Folder(Application application, string entryId)
        {
            _entryId = entryId;
            _items = new Items(application);
            // An Exchange private store entry id: flags, the EMSMDB provider uid, the dll name and the owner's DN.
            StoreEntryId = new byte[4].Concat(Application.FromHex("38A1BB1005E5101AA1BB08002B2A56C2")).Concat(new byte[2])
                .Concat(Encoding.ASCII.GetBytes("EMSMDB.DLL\0")).Concat(new byte[4])
                .Concat(Encoding.ASCII.GetBytes(application.User.Address + "\0")).ToArray();
        }

        public string Name { get { return "Calendar"; } }

        public string EntryID { get { return _entryId; } }

        public string StoreID { get { return Application.Hex(StoreEntryId); } }

        public Items Items { get { return _items; } }
    }

    /// <summary>Outlook's Items of the calendar: the single appointments and series masters.</summary>
    public class Items : IEnumerable
    {
        private readonly Application _application;
        private readonly List<AppointmentItem> _items = new List<AppointmentItem>();

        internal Items(Application application)
        {
            _application = application;
        }

        public event Action<object> ItemAdd;

        public event Action<object> ItemChange;

        public event Action ItemRemove;

        public int Count { get { lock (_application.Sync) return _items.Count; } }

        /// <summary>1-based.</summary>
        public AppointmentItem Item(int index)
        {
            lock (_application.Sync) return _items[index - 1];
        }

        public IEnumerator GetEnumerator()
        {
            lock (_application.Sync) return _items.ToList().GetEnumerator();
        }

        /// <summary>olAppointmentItem (1): a new, unsaved appointment of this folder.</summary>
        public AppointmentItem Add(object type)
        {
            return _application.CreateItem(type == null || type is System.Reflection.Missing ? 1 : Convert.ToInt32(type));
        }

        internal void Load(AppointmentItem item)
        {
            lock (_application.Sync) _items.Add(item);
        }

        internal bool Remove(AppointmentItem item)
        {
            lock (_application.Sync) return _items.Remove(item);
        }

        internal List<ItemData> SavedData()
        {
            lock (_application.Sync) return _items.Select(i => i.SavedData).ToList();
        }

        internal void RaiseItemAdd(AppointmentItem item) { ItemAdd?.Invoke(item); }

        internal void RaiseItemChange(AppointmentItem item) { ItemChange?.Invoke(item); }

        internal void RaiseItemRemove() { ItemRemove?.Invoke(); }
    }

    /// <summary>Outlook's AddressEntry of a resolved recipient ("EX" for Exchange mailboxes, else "SMTP").</summary>
    public class AddressEntry
    {
        internal readonly string Smtp;
        private readonly ExchangeUser _exchangeUser;

        internal AddressEntry(string name, string address, string smtp, string type = "EX")
        {
            Name = name;
            Address = address;
            Smtp = smtp;
            Type = type;
            if (type == "EX") _exchangeUser = new ExchangeUser(name, smtp);
        }

        public string Name { get; private set; }

        /// <summary>The legacy Exchange DN for "EX" entries, else the SMTP address.</summary>
        public string Address { get; private set; }

        public string Type { get; private set; }

        /// <summary>Null for entries that are not Exchange mailboxes, as in Outlook.</summary>
        public ExchangeUser GetExchangeUser()
        {
            return _exchangeUser;
        }
    }

    /// <summary>Outlook's ExchangeUser of an Exchange address entry.</summary>
    public class ExchangeUser
    {
        internal ExchangeUser(string name, string smtp)
        {
            Name = name;
            PrimarySmtpAddress = smtp;
            var space = name.IndexOf(' ');
            FirstName = space < 0 ? name : name.Substring(0, space);
            LastName = space < 0 ? "" : name.Substring(space + 1);
        }

        public string PrimarySmtpAddress { get; private set; }

        public string Name { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public string CompanyName { get { return ""; } }
    }

    /// <summary>Outlook's TimeZone of an item: always the machine's local zone here.</summary>
    public class OutlookTimeZone
    {
        public string ID { get { return TimeZoneInfo.Local.Id; } }

        public string Name { get { return TimeZoneInfo.Local.DisplayName; } }
    }

    /// <summary>Outlook's Explorer (the main window) with its menu bar.</summary>
    public class Explorer
    {
        private readonly Application _application;
        private readonly CommandBars _commandBars = new CommandBars();

        internal Explorer(Application application)
        {
            _application = application;
        }

        public event Action Close;

        public CommandBars CommandBars { get { return _commandBars; } }

        public string Caption { get { return "Calendar - " + _application.User.Smtp + " - Outlook"; } }

        internal void RaiseClose() { Close?.Invoke(); }
    }

    /// <summary>Outlook's Inspectors: the open item windows.</summary>
    public class Inspectors : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Inspector> _inspectors = new List<Inspector>();
        private Inspector _active;

        internal Inspectors(Application application)
        {
            _application = application;
        }

        public event Action<object> NewInspector;

        public int Count { get { lock (_application.Sync) return _inspectors.Count; } }

        public IEnumerator GetEnumerator()
        {
            lock (_application.Sync) return _inspectors.ToList().GetEnumerator();
        }

        internal void Opened(Inspector inspector)
        {
            lock (_application.Sync) _inspectors.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        /// <summary>Makes an inspector (or, for null, the explorer) the active window: Deactivate, then Activate.</summary>
        internal void SetActive(Inspector inspector)
        {
            Inspector previous;
            lock (_application.Sync)
            {
                previous = _active;
                if (previous == inspector) return;
                _active = inspector;
            }
            previous?.RaiseDeactivate();
            inspector?.RaiseActivate();
        }

        internal void Closed(Inspector inspector)
        {
            bool wasActive;
            lock (_application.Sync)
            {
                _inspectors.Remove(inspector);
                wasActive = _active == inspector;
                if (wasActive) _active = null;
            }
            if (wasActive) inspector.RaiseDeactivate();
            inspector.RaiseClose();
        }
    }

    /// <summary>
    /// Outlook's inspector events (InspectorEvents_10), kept apart from the inspector's methods of the
    /// same names (Activate, Close) as in Outlook's own event interface. C# code subscribes through this type.
    /// </summary>
    public abstract class InspectorEvents
    {
        public event Action Activate;

        public event Action Deactivate;

        public event Action Close;

        internal void RaiseActivate() { Activate?.Invoke(); }

        internal void RaiseDeactivate() { Deactivate?.Invoke(); }

        internal void RaiseClose() { Close?.Invoke(); }
    }

    /// <summary>Outlook's Inspector: the window of one item, with its own command bars.</summary>
    public class Inspector : InspectorEvents
    {
        private readonly Application _application;
        private readonly AppointmentItem _item;
        private readonly CommandBars _commandBars = new CommandBars();

        internal Inspector(Application application, AppointmentItem item)
        {
            _application = application;
            _item = item;
        }

        /// <summary>True from Display until Close.</summary>
        internal bool IsOpen { get; set; }

        public AppointmentItem CurrentItem { get { return _item; } }

        public CommandBars CommandBars { get { return _commandBars; } }

        public string Caption
        {
            get { return (_item.Subject == "" ? "Untitled" : _item.Subject) + (_item.MeetingStatus == 0 ? " - Appointment" : " - Meeting"); }
        }

        public new void Activate()
        {
            if (IsOpen) _application.Inspectors.SetActive(this);
        }

        public new void Close(int saveMode)
        {
            _item.Close(saveMode);
        }

        public void Display()
        {
            _item.Display();
        }
    }
}
