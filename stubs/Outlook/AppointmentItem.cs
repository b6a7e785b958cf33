// Stand-in for Outlook, written from the add-in's calls: the appointment item with its events,
// recipients and MAPI properties (PropertyAccessor).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace OutlookStandIn
{
    /// <summary>
    /// Outlook's item events (ItemEvents_10), kept apart from the item's methods of the same names
    /// (Send, Close) as in Outlook's own event interface. C# code subscribes through this type.
    /// </summary>
    public abstract class ItemEvents
    {
        public event Action Open;

        public event Action<string> PropertyChange;

        public event Action Write;

        public event Action Send;

        public event Action Close;

        internal void RaiseOpen() { Open?.Invoke(); }

        internal void RaisePropertyChange(params string[] names)
        {
            foreach (var name in names)
            {
                PropertyChange?.Invoke(name);
            }
        }

        internal void RaiseWrite() { Write?.Invoke(); }

        internal void RaiseSend() { Send?.Invoke(); }

        internal void RaiseClose() { Close?.Invoke(); }
    }

    /// <summary>
    /// Outlook's AppointmentItem: a single appointment, a series master, or an occurrence or exception
    /// of a series (whose Parent is the master). One instance per item.
    /// </summary>
    public class AppointmentItem : ItemEvents
    {
        // The sequences Outlook 2016 raises when an inspector's start, end or all-day field changes.
        private static readonly string[] StartChanged = { "StartInStartTimeZone", "StartUTC", "End", "EndInEndTimeZone", "EndUTC", "Start", "StartInStartTimeZone" };
        private static readonly string[] EndChanged = { "EndInEndTimeZone", "EndUTC", "Duration", "End", "EndInEndTimeZone" };
        private static readonly string[] AllDayChanged = { "BusyStatus", "Start", "StartInStartTimeZone", "StartUTC", "End", "EndInEndTimeZone", "EndUTC", "Duration", "AllDayEvent", "ReminderMinutesBeforeStart" };

        internal readonly Application App;
        private readonly AppointmentItem _master;
        private readonly DateTime _originalStart;
        private readonly Dictionary<DateTime, AppointmentItem> _occurrences = new Dictionary<DateTime, AppointmentItem>();
        private readonly object _mapiObject = new object();
        private readonly Recipients _recipients;
        private readonly PropertyAccessor _propertyAccessor;
        private ItemData _data;
        private ItemData _saved;
        private bool _isSaved;
        private Inspector _inspector;

        /// <summary>A new item, starting at the next half hour.</summary>
        internal AppointmentItem(Application application) : this(application, null, default(DateTime))
        {
            var now = DateTime.Now;
            var start = Local(now.Date.AddMinutes(Math.Ceiling(now.TimeOfDay.TotalMinutes / 30) * 30));
            Data = new ItemData { Start = start, End = start.AddMinutes(30), Organizer = application.User.Name };
        }

        /// <summary>An item of the mailbox file.</summary>
        internal AppointmentItem(Application application, ItemData saved) : this(application, null, default(DateTime))
        {
            _saved = saved;
            Data = Clone(saved);
            _isSaved = true;
        }

        /// <summary>An occurrence or exception of a series.</summary>
        internal AppointmentItem(AppointmentItem master, DateTime originalStart) : this(master.App, master, originalStart)
        {
            Data = master.OccurrenceData(originalStart);
            _isSaved = true;
        }

        private AppointmentItem(Application application, AppointmentItem master, DateTime originalStart)
        {
            App = application;
            _master = master;
            _originalStart = originalStart;
            _recipients = new Recipients(this);
            _propertyAccessor = new PropertyAccessor(this);
        }

        internal object Sync { get { return App.Sync; } }

        /// <summary>The item's current state; setting it joins the recipients and pattern to this item.</summary>
        internal ItemData Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                value.Recipients.ForEach(r => r.Item = this);
                if (value.Pattern != null) value.Pattern.Master = this;
            }
        }

        internal ItemData SavedData { get { return _saved; } }

        internal bool IsOpen { get { return _inspector != null && _inspector.IsOpen; } }

        #region Properties

        /// <summary>olAppointment: what kind of Outlook item this is.</summary>
        public int Class { get { return 26; } }

        public string Subject { get { return _data.Subject; } set { Update(d => Change(ref d.Subject, value ?? ""), "Subject"); } }

        public string Location { get { return _data.Location; } set { Update(d => Change(ref d.Location, value ?? ""), "Location"); } }

        public string Body { get { return _data.Body; } set { Update(d => Change(ref d.Body, value ?? ""), "Body"); } }

        /// <summary>Local time. Setting it keeps the duration, moving End (and a series).</summary>
        public DateTime Start
        {
            get { return _data.Start; }
            set
            {
                var start = Local(value);
                Update(d => Move(d, start - d.Start, TimeSpan.Zero) && Reset(), StartChanged);
            }
        }

        /// <summary>Local time; not before Start.</summary>
        public DateTime End
        {
            get { return _data.End; }
            set
            {
                var end = Local(value);
                if (end < _data.Start) throw new ArgumentException("The end date you entered occurs before the start date.");
                Update(d => Move(d, TimeSpan.Zero, end - d.End) && Reset(), EndChanged);
            }
        }

        /// <summary>Minutes from Start to End; setting it moves End.</summary>
        public int Duration
        {
            get { var d = _data; return (int)(d.End - d.Start).TotalMinutes; }
            set { End = _data.Start.AddMinutes(value); }
        }

        public DateTime StartUTC { get { return Utc(_data.Start); } }

        public DateTime EndUTC { get { return Utc(_data.End); } }

        public DateTime StartInStartTimeZone { get { return _data.Start; } }

        public DateTime EndInEndTimeZone { get { return _data.End; } }

        public OutlookTimeZone StartTimeZone { get { return App.TimeZone; } }

        public OutlookTimeZone EndTimeZone { get { return App.TimeZone; } }

        /// <summary>Setting it to true moves Start and End to whole days.</summary>
        public bool AllDayEvent
        {
            get { return _data.AllDayEvent; }
            set
            {
                Update(d =>
                {
                    if (!Change(ref d.AllDayEvent, value)) return false;
                    if (value)
                    {
                        var end = d.End > d.End.Date ? d.End.Date.AddDays(1) : d.End.Date;
                        d.Start = d.Start.Date;
                        d.End = end > d.Start ? end : d.Start.AddDays(1);
                    }
                    return Reset();
                }, AllDayChanged);
            }
        }

        /// <summary>OlBusyStatus: 0 free, 1 tentative, 2 busy (default), 3 out of office, 4 working elsewhere.</summary>
        public int BusyStatus { get { return _data.BusyStatus; } set { Update(d => Change(ref d.BusyStatus, value), "BusyStatus"); } }

        /// <summary>OlSensitivity: 0 normal, 1 personal, 2 private, 3 confidential.</summary>
        public int Sensitivity { get { return _data.Sensitivity; } set { Update(d => Change(ref d.Sensitivity, value), "Sensitivity"); } }

        public int ReminderMinutesBeforeStart
        {
            get { return _data.ReminderMinutesBeforeStart; }
            set { Update(d => Change(ref d.ReminderMinutesBeforeStart, value), "ReminderMinutesBeforeStart"); }
        }

        /// <summary>
        /// OlMeetingStatus: 0 appointment, 1 meeting, 3 received, 5 cancelled, 7 received and cancelled.
        /// Making an appointment a meeting adds the organizer as its first recipient, as Outlook does.
        /// </summary>
        public int MeetingStatus
        {
            get { return _data.MeetingStatus; }
            set
            {
                bool organizerAdded = false;
                Update(d =>
                {
                    if (!Change(ref d.MeetingStatus, value)) return false;
                    if (value == 1 && !d.Recipients.Any(r => r.MeetingResponseStatus == 1))
                    {
                        d.Recipients.Insert(0, new Recipient(App.User) { Item = this, MeetingResponseStatus = 1 });
                        organizerAdded = true;
                    }
                    return true;
                }, "MeetingStatus");
                if (organizerAdded) RaisePropertyChange("RequiredAttendees");
            }
        }

        public string Organizer { get { return _data.Organizer; } }

        public string RequiredAttendees { get { return Names(1); } }

        public string OptionalAttendees { get { return Names(2); } }

        public string Resources { get { return Names(3); } }

        public Recipients Recipients { get { return _recipients; } }

        /// <summary>"" until first saved; an occurrence has its master's.</summary>
        public string EntryID { get { return _master != null ? _master.EntryID : _data.EntryID; } }

        /// <summary>"" until first saved; an occurrence has its master's with the original date in it.</summary>
        public string GlobalAppointmentID
        {
            get
            {
                if (_master == null) return _data.GlobalAppointmentID;
                var id = _master.GlobalAppointmentID;
                var date = (_originalStart.Year << 16) | (_originalStart.Month << 8) | _originalStart.Day;
                return id == "" ? "" : id.Substring(0, 32) + date.ToString("X8") + id.Substring(40);
            }
        }

        public bool Saved { get { return _isSaved; } }

        public bool IsRecurring { get { return _master != null || _data.Pattern != null; } }

        /// <summary>OlRecurrenceState: 0 not recurring, 1 master, 2 occurrence, 3 exception.</summary>
        public int RecurrenceState
        {
            get
            {
                if (_master == null) return _data.Pattern != null ? 1 : 0;
                var exception = _master.FindException(_originalStart);
                return exception != null && !exception.Deleted ? 3 : 2;
            }
        }

        /// <summary>The calendar folder, or the master of an occurrence or exception.</summary>
        public object Parent { get { return (object)_master ?? App.Calendar; } }

        public object MAPIOBJECT { get { return _mapiObject; } }

        public PropertyAccessor PropertyAccessor { get { return _propertyAccessor; } }

        /// <summary>The item's inspector (not displayed until Display).</summary>
        public Inspector GetInspector
        {
            get { lock (Sync) return _inspector ?? (_inspector = new Inspector(App, this)); }
        }

        #endregion

        #region Methods

        /// <summary>The series' pattern; on a single appointment it makes a weekly series with no end.</summary>
        public RecurrencePattern GetRecurrencePattern()
        {
            if (_master != null) return _master.GetRecurrencePattern();
            var pattern = new RecurrencePattern();
            Update(d =>
            {
                if (d.Pattern != null) return false;
                d.Pattern = pattern;
                pattern.Master = this;
                pattern.SetDefaults(1);
                return true;
            }, "IsRecurring");
            return _data.Pattern;
        }

        /// <summary>As Outlook's recurrence dialog: the pattern chosen (ending after a count, else on a date, else never) reaches the item as one change.</summary>
        internal void ApplyRecurrence(int type, int occurrences, DateTime? endDate)
        {
            Update(d =>
            {
                if (d.Pattern == null) d.Pattern = new RecurrencePattern { Master = this };
                d.Pattern.Define(type, occurrences, endDate);
                return Reset();
            }, "IsRecurring");
        }

        public void ClearRecurrencePattern()
        {
            if (_master != null) throw new InvalidOperationException("An occurrence has no recurrence pattern of its own");
            Update(d =>
            {
                if (d.Pattern == null) return false;
                d.Pattern = null;
                d.Exceptions.Clear();
                return Reset();
            }, "IsRecurring");
        }

        /// <summary>
        /// Write (while Saved is false), then the ids of a first save, Saved = true, and the calendar's
        /// ItemAdd (new) or ItemChange. An occurrence becomes an exception of its master (ItemChange of the master).
        /// </summary>
        public void Save()
        {
            if (_isSaved) return;
            RaiseWrite();
            bool added = false;
            lock (Sync)
            {
                _data.LastModifierName = App.User.Name;
                if (_master != null)
                {
                    _master.StoreException(_originalStart, Clone(_data));
                }
                else
                {
                    if (_saved == null)
                    {
                        added = true;
                        NewIds(_data);
                        App.Calendar.Items.Load(this);
                    }
                    _saved = Clone(_data);
                    foreach (var occurrence in _occurrences.Values.Where(o => o._isSaved && o.RecurrenceState == 2))
                    {
                        occurrence.Data = OccurrenceData(occurrence._originalStart);
                    }
                }
                _isSaved = true;
                App.Persist();
            }
            if (_master != null) App.Calendar.Items.RaiseItemChange(_master);
            else if (added) App.Calendar.Items.RaiseItemAdd(this);
            else App.Calendar.Items.RaiseItemChange(this);
        }

        /// <summary>
        /// Send, then the save sequence and the closing of an open inspector. A cancelled meeting
        /// (MeetingStatus 5) is deleted instead of saved.
        /// </summary>
        public new void Send()
        {
            RaiseSend();
            lock (Sync)
            {
                if (_data.Sent) _data.Sequence++;
                _data.Sent = true;
                _isSaved = false;
            }
            if (_data.MeetingStatus == 5)
            {
                Delete();
                return;
            }
            Save();
            if (IsOpen) Close(0);
        }

        /// <summary>
        /// Close, then save (0) or discard (1), then the inspector's Deactivate and Close. Prompt (2) asks
        /// whether to save unsaved changes: Yes saves, No discards, Cancel leaves the item open.
        /// </summary>
        public new void Close(int saveMode)
        {
            RaiseClose();
            if (saveMode == 2 && !_isSaved)
            {
                var answer = MessageBox.Show("Do you want to save changes?", "Microsoft Outlook", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (answer == DialogResult.Cancel) return;
                saveMode = answer == DialogResult.Yes ? 0 : 1;
            }
            if (saveMode == 1) Revert();
            else if (saveMode == 0) Save();
            Inspector inspector;
            lock (Sync)
            {
                inspector = IsOpen ? _inspector : null;
                _inspector = null;
                if (inspector != null) inspector.IsOpen = false;
            }
            if (inspector != null) App.Inspectors.Closed(inspector);
        }

        /// <summary>Closes an open inspector, then removes the item (ItemRemove), or the occurrence from its series (ItemChange of the master).</summary>
        public void Delete()
        {
            if (IsOpen) Close(-1);
            lock (Sync)
            {
                if (_master != null) _master.StoreException(_originalStart, null);
                else if (!App.Calendar.Items.Remove(this)) return;
                App.Persist();
            }
            if (_master != null) App.Calendar.Items.RaiseItemChange(_master);
            else App.Calendar.Items.RaiseItemRemove();
        }

        /// <summary>Opens the item's inspector: NewInspector, Open, then the inspector's Activate.</summary>
        public void Display()
        {
            var inspector = GetInspector;
            bool opened;
            lock (Sync)
            {
                opened = !inspector.IsOpen;
                inspector.IsOpen = true;
            }
            if (opened)
            {
                App.Inspectors.Opened(inspector);
                RaiseOpen();
            }
            inspector.Activate();
        }

        /// <summary>A saved copy in the calendar (properties, PropertyAccessor values, recipients), raising ItemAdd.</summary>
        public AppointmentItem Copy()
        {
            AppointmentItem copy;
            lock (Sync)
            {
                var data = Clone(_data);
                NewIds(data);
                copy = new AppointmentItem(App, data);
                App.Calendar.Items.Load(copy);
                App.Persist();
            }
            App.Calendar.Items.RaiseItemAdd(copy);
            return copy;
        }

        #endregion

        #region Internals

        /// <summary>Applies a change under the lock; when it changed something, Saved = false and the names are raised.</summary>
        internal void Update(Func<ItemData, bool> change, params string[] names)
        {
            lock (Sync)
            {
                if (!change(_data)) return;
                _isSaved = false;
            }
            RaisePropertyChange(names);
        }

        internal static bool Change<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }

        /// <summary>The start a user saw for an exception, in UTC; default for other items.</summary>
        internal DateTime ExceptionReplaceTime
        {
            get { return RecurrenceState == 3 ? Utc(_originalStart) : default(DateTime); }
        }

        /// <summary>The occurrence or exception originally starting then (same instance each time).</summary>
        internal AppointmentItem Occurrence(DateTime originalStart)
        {
            lock (Sync)
            {
                AppointmentItem occurrence;
                if (!_occurrences.TryGetValue(originalStart, out occurrence))
                {
                    _occurrences[originalStart] = occurrence = new AppointmentItem(this, originalStart);
                }
                return occurrence;
            }
        }

        /// <summary>The occurrence or exception starting now at the given time; throws when there is none.</summary>
        internal AppointmentItem OccurrenceAt(DateTime start)
        {
            lock (Sync)
            {
                var moved = _data.Exceptions.FirstOrDefault(e => !e.Deleted && e.Item.Start == start);
                if (moved != null) return Occurrence(moved.OriginalDate);
                if (FindException(start) == null && _data.Pattern.Dates().TakeWhile(d => d <= start).Contains(start)) return Occurrence(start);
            }
            throw new COMException("You changed one of the recurrences of this item, and this instance no longer exists.", unchecked((int)0x8004010F));
        }

        internal ExceptionData FindException(DateTime originalStart)
        {
            lock (Sync) return _data.Exceptions.FirstOrDefault(e => e.OriginalDate == originalStart);
        }

        /// <summary>Records a changed (item data) or deleted (null) occurrence, in the current and the saved series.</summary>
        private void StoreException(DateTime originalStart, ItemData item)
        {
            foreach (var data in new[] { _data, _saved }.Where(d => d != null))
            {
                data.Exceptions.RemoveAll(e => e.OriginalDate == originalStart);
                data.Exceptions.Add(new ExceptionData { OriginalDate = originalStart, Deleted = item == null, Item = item == null ? null : Clone(item) });
                data.Exceptions.Sort((a, b) => a.OriginalDate.CompareTo(b.OriginalDate));
            }
        }

        private ItemData OccurrenceData(DateTime originalStart)
        {
            var exception = FindException(originalStart);
            if (exception != null && !exception.Deleted) return Clone(exception.Item);
            var data = Clone(_data);
            data.Pattern = null;
            data.Exceptions.Clear();
            data.End = originalStart + (data.End - data.Start);
            data.Start = originalStart;
            return data;
        }

        private void Revert()
        {
            lock (Sync)
            {
                if (_master != null) Data = _master.OccurrenceData(_originalStart);
                else if (_saved != null) Data = Clone(_saved);
                _isSaved = _master != null || _saved != null;
                _occurrences.Clear();
            }
        }

        /// <summary>A new entry id and global object id (Outlook's layout: class id, no instance date, creation time, a unique part).</summary>
        private static void NewIds(ItemData data)
        {
            data.EntryID = "00000000" + Application.NewHex(44);
            data.GlobalAppointmentID = "040000008200E00074C5B7101A82E00800000000" + DateTime.UtcNow.ToFileTimeUtc().ToString("X16")
                + "000000000000000010000000" + Application.NewHex(16);
        }

        /// <summary>Forgets the occurrences of a series whose times or pattern changed.</summary>
        internal bool Reset()
        {
            _occurrences.Clear();
            return true;
        }

        private static bool Move(ItemData data, TimeSpan startShift, TimeSpan endShift)
        {
            if (startShift == TimeSpan.Zero && endShift == TimeSpan.Zero) return false;
            data.Start += startShift;
            data.End += startShift + endShift;
            return true;
        }

        private string Names(int type)
        {
            lock (Sync) return string.Join("; ", _data.Recipients.Where(r => r.Type == type).Select(r => r.Name));
        }

        internal static ItemData Clone(ItemData data)
        {
            return JsonConvert.DeserializeObject<ItemData>(JsonConvert.SerializeObject(data, Application.Json), Application.Json);
        }

        private static DateTime Local(DateTime value)
        {
            return DateTime.SpecifyKind(value, DateTimeKind.Unspecified);
        }

        internal static DateTime Utc(DateTime local)
        {
            return DateTime.SpecifyKind(local, DateTimeKind.Local).ToUniversalTime();
        }

        #endregion
    }

    /// <summary>What the mailbox keeps of an item (and a copy keeps of its original).</summary>
    internal class ItemData
    {
        public string EntryID = "", GlobalAppointmentID = "", Subject = "", Location = "", Body = "", Organizer = "", LastModifierName = "";
        public DateTime Start, End;
        public bool AllDayEvent, Sent;
        public int BusyStatus = 2, Sensitivity, ReminderMinutesBeforeStart = 15, MeetingStatus, Sequence;
        /// <summary>PR_ACCESS: all rights (0x3F), or fewer for an item of a calendar shared read-only (2).</summary>
        public int Access = 0x3F;
        public List<Recipient> Recipients = new List<Recipient>();
        public RecurrencePattern Pattern;
        public List<ExceptionData> Exceptions = new List<ExceptionData>();
        public Dictionary<string, StoredValue> Properties = new Dictionary<string, StoredValue>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A changed (Item) or deleted occurrence of a series, by its original start.</summary>
    internal class ExceptionData
    {
        public DateTime OriginalDate;
        public bool Deleted;
        public ItemData Item;
    }

    /// <summary>A PropertyAccessor value with its CLR type, so that an int stays an int in the file.</summary>
    internal class StoredValue
    {
        public string Type, Value;

        internal static StoredValue From(object value)
        {
            var bytes = value as byte[];
            if (bytes != null) return new StoredValue { Type = "bytes", Value = Convert.ToBase64String(bytes) };
            if (value is DateTime) return new StoredValue { Type = "date", Value = ((DateTime)value).ToString("o") };
            return new StoredValue { Type = value.GetType().FullName, Value = Convert.ToString(value, CultureInfo.InvariantCulture) };
        }

        internal object ToValue()
        {
            if (Type == "bytes") return Convert.FromBase64String(Value);
            if (Type == "date") return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(Value, System.Type.GetType(Type), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Outlook's Recipients of an item.</summary>
    public class Recipients : IEnumerable
    {
        private readonly AppointmentItem _item;

        internal Recipients(AppointmentItem item)
        {
            _item = item;
        }

        public int Count { get { lock (_item.Sync) return _item.Data.Recipients.Count; } }

        /// <summary>1-based.</summary>
        public Recipient Item(int index)
        {
            lock (_item.Sync) return _item.Data.Recipients[index - 1];
        }

        /// <summary>An unresolved required attendee.</summary>
        public Recipient Add(string name)
        {
            var recipient = new Recipient { Item = _item, Name = name ?? "" };
            _item.Update(d =>
            {
                d.Recipients.Add(recipient);
                return true;
            }, Recipient.ChangeNames(1));
            return recipient;
        }

        /// <summary>1-based.</summary>
        public void Remove(int index)
        {
            int type = 0;
            _item.Update(d =>
            {
                type = d.Recipients[index - 1].Type;
                d.Recipients.RemoveAt(index - 1);
                return true;
            });
            _item.RaisePropertyChange(Recipient.ChangeNames(type));
        }

        public bool ResolveAll()
        {
            return this.Cast<Recipient>().Select(r => r.Resolve()).ToList().All(resolved => resolved);
        }

        public IEnumerator GetEnumerator()
        {
            lock (_item.Sync) return _item.Data.Recipients.ToList().GetEnumerator();
        }
    }

    /// <summary>Outlook's Recipient: a name resolved against the address book.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Recipient
    {
        [JsonProperty] private int _type = 1;
        [JsonProperty] private string _entryType = "", _smtp = "";
        private AddressEntry _entry;

        internal Recipient()
        {
            Address = "";
        }

        internal Recipient(AddressEntry entry) : this()
        {
            SetEntry(entry);
        }

        /// <summary>The item whose recipient this is (null for the current user).</summary>
        internal AppointmentItem Item { get; set; }

        /// <summary>The PropertyChange names of a change to a recipient of this type (resources are on the To line).</summary>
        internal static string[] ChangeNames(int type)
        {
            return type == 2 ? new[] { "OptionalAttendees" } : type == 3 ? new[] { "Resources", "RequiredAttendees" } : new[] { "RequiredAttendees" };
        }

        [JsonProperty]
        public string Name { get; internal set; }

        /// <summary>The legacy DN of an Exchange recipient, else the SMTP address; "" until resolved.</summary>
        [JsonProperty]
        public string Address { get; private set; }

        [JsonProperty]
        public bool Resolved { get; private set; }

        /// <summary>OlResponseStatus: 0 none, 1 organizer, 2 tentative, 3 accepted, 4 declined, 5 not responded.</summary>
        [JsonProperty]
        public int MeetingResponseStatus { get; internal set; }

        /// <summary>OlMeetingRecipientType: 1 required, 2 optional, 3 resource.</summary>
        public int Type
        {
            get { return _type; }
            set
            {
                var old = _type;
                if (Item == null) _type = value;
                else Item.Update(d => AppointmentItem.Change(ref _type, value), ChangeNames(old).Union(ChangeNames(value)).ToArray());
            }
        }

        /// <summary>Null until resolved.</summary>
        public AddressEntry AddressEntry
        {
            get { return Resolved ? _entry ?? (_entry = new AddressEntry(Name, Address, _smtp, _entryType)) : null; }
        }

        public bool Resolve()
        {
            if (Resolved || Item == null) return Resolved;
            var entry = Item.App.Resolve(Name);
            var renamed = entry.Name != Name;
            Item.Update(d => SetEntry(entry), renamed ? ChangeNames(_type) : new string[0]);
            return true;
        }

        private bool SetEntry(AddressEntry entry)
        {
            Name = entry.Name;
            Address = entry.Address;
            _smtp = entry.Smtp;
            _entryType = entry.Type;
            _entry = entry;
            Resolved = true;
            return true;
        }
    }

    /// <summary>
    /// Outlook's PropertyAccessor of an item: values set are kept with the item (and its copies); the
    /// MAPI properties the store computes are answered here; an unknown, unset property throws.
    /// </summary>
    public class PropertyAccessor
    {
        private const string Tag = "http://schemas.microsoft.com/mapi/proptag/0x";
        private const string Appointment = "http://schemas.microsoft.com/mapi/id/{00062002-0000-0000-C000-000000000046}/";

        private static readonly Dictionary<string, Func<AppointmentItem, object>> Computed =
            new Dictionary<string, Func<AppointmentItem, object>>(StringComparer.OrdinalIgnoreCase)
            {
                { Tag + "0FF40003", i => i.Data.Access },                                                   // PR_ACCESS
                { Tag + "0FFF0102", i => i.EntryID == "" ? null : Application.FromHex(i.EntryID) },           // PR_ENTRYID
                { Tag + "0FFB0102", i => i.App.Calendar.StoreEntryId.ToArray() },                            // PR_STORE_ENTRYID
                { Tag + "34140102", i => Application.FromHex("5494A1C0297F101BA58708002B2A2517") },         // PR_MDB_PROVIDER
                { Tag + "3FFA001E", i => i.Data.LastModifierName == "" ? null : i.Data.LastModifierName },    // PR_LAST_MODIFIER_NAME
                { Appointment + "820D0040", i => i.StartUTC },                                               // PidLidAppointmentStartWhole
                { Appointment + "82010003", i => i.Data.Sequence },                                          // PidLidAppointmentSequence
                { Appointment + "82280040", i => i.ExceptionReplaceTime },                                   // PidLidExceptionReplaceTime
                { Appointment + "82160102", i => new byte[0] },                                              // PidLidAppointmentRecur
            };

        private readonly AppointmentItem _item;

        internal PropertyAccessor(AppointmentItem item)
        {
            _item = item;
        }

        public object GetProperty(string schemaName)
        {
            Func<AppointmentItem, object> compute;
            StoredValue stored;
            var value = Computed.TryGetValue(schemaName, out compute) ? compute(_item) : null;
            lock (_item.Sync)
            {
                if (value == null && _item.Data.Properties.TryGetValue(schemaName, out stored)) value = stored.ToValue();
            }
            if (value == null) throw new COMException("The property \"" + schemaName + "\" is unknown or cannot be found.", unchecked((int)0x8004010F));
            return value;
        }

        public void SetProperty(string schemaName, object value)
        {
            var stored = StoredValue.From(value);
            _item.Update(d =>
            {
                d.Properties[schemaName] = stored;
                return true;
            });
        }

        public void DeleteProperty(string schemaName)
        {
            _item.Update(d => d.Properties.Remove(schemaName));
        }
    }
}
