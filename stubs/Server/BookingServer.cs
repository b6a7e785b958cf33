// Stand-in for the booking server, written from the add-in's calls: serves the
// Booking.NET/OutlookService.mvc/* calls of TallerelHttpSession, ServiceConnectivity and
// AddInUpdater from state held in memory and loaded from a seed file.
namespace QuabeLio.Server
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// HTTP server on 127.0.0.1 answering the add-in's service calls; every answer is computed
    /// from the seeded state and the request, and Synchronize/Delete change that state.
    /// </summary>
    public sealed class BookingServer : IDisposable
    {
        private const string ServicePath = "/Booking.NET/OutlookService.mvc/";
        private const int WindowsMode = 2;
        private const int Ok = -200, NotFound = -1, Duplicate = -510, DeletedOccurrence = -511;

        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, int> _sessions = new Dictionary<string, int>();
        private readonly string _seedFolder;
        private readonly Seed _state;

        public BookingServer(int port, string seedFile)
        {
            _state = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedFile));
            _seedFolder = Path.GetDirectoryName(Path.GetFullPath(seedFile));
            _listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
        }

        private HandshakeToken Handshake
        {
            get { return _state.Settings.Handshake; }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "BookingServer" }.Start();
        }

        public void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stop() ends a waiting GetContext with an exception.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        Handle(context);
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        // The server stopped while it was answering.
                    }
                });
            }
        }

        #region Dispatch

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                lock (_lock)
                {
                    Dispatch(request, response, body);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.AbsolutePath, response.StatusCode);
                response.Close();
            }
        }

        private void Dispatch(HttpListenerRequest request, HttpListenerResponse response, string body)
        {
            var path = request.Url.AbsolutePath;
            var at = path.IndexOf(ServicePath, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                response.StatusCode = 404;
                return;
            }

            // Windows mode: every call carries HTTP credentials (Basic after the challenge).
            var windowsUser = BasicUser(request);
            if (Handshake.AuthenticationMode == WindowsMode && windowsUser == null)
            {
                response.AddHeader("WWW-Authenticate", "Basic realm=\"Tallerel\"");
                response.StatusCode = 401;
                return;
            }

            var action = path.Substring(at + ServicePath.Length).Trim('/');
            switch (action.ToLowerInvariant())
            {
                case "connect":
                    WriteJson(response, Handshake);
                    return;
                case "checkfornewversion":
                    WriteUpdate(request, response);
                    return;
                case "authenticate":
                    Authenticate(request, response, ReadFields(body), windowsUser);
                    return;
            }

            var caller = Handshake.AuthenticationMode == WindowsMode ? windowsUser : SessionUser(request);
            if (caller == null)
            {
                response.StatusCode = 401;
                return;
            }

            switch (action.ToLowerInvariant())
            {
                case "getuseridbydistinguishedname":
                    var user = FindUser(DistinguishedNameField(ReadFields(body)));
                    WriteJson(response, user == null ? NotFound : user.Id);
                    return;
                case "issecretaryforuserwithdistinguishedname":
                    var target = FindUser(DistinguishedNameField(ReadFields(body)));
                    WriteJson(response, target != null && (target.Id == caller.Id || caller.SecretaryOf.Contains(target.Id)));
                    return;
                case "getmeetingidbyappointmentid":
                    Meeting found;
                    WriteJson(response, Match(FormAppointmentId(ReadFields(body)), out found));
                    return;
                case "getmeetinginfobyappointmentid":
                    Meeting meeting;
                    var appointmentId = FormAppointmentId(ReadFields(body));
                    WriteJson(response, Match(appointmentId, out meeting) > 0 ? Describe(meeting, appointmentId) : null);
                    return;
                case "deletemeetingwithappointmentid":
                    Delete(FormAppointmentId(ReadFields(body)));
                    WriteJson(response, Ok);
                    return;
                case "synchronize":
                    foreach (var sync in JsonConvert.DeserializeObject<SyncRequest[]>(body) ?? new SyncRequest[0])
                    {
                        Synchronize(sync);
                    }
                    WriteJson(response, Ok);
                    return;
                case "synchronizewithcalendar":
                    var calendar = JsonConvert.DeserializeObject<CalendarSyncRequest>(body);
                    foreach (var appointment in calendar.Appointments ?? new AppointmentDescriptor[0])
                    {
                        if (!(calendar.IgnoreIds ?? new AppointmentId[0]).Any(id => id.Matches(appointment.Id))) Update(appointment);
                    }
                    WriteJson(response, Ok);
                    return;
                case "getresourcelist":
                    WriteJson(response, ResourceList(ReadFields(body)));
                    return;
                default:
                    response.StatusCode = 404;
                    return;
            }
        }

        #endregion

        #region Identity

        private void Authenticate(HttpListenerRequest request, HttpListenerResponse response, IDictionary<string, string> fields, User windowsUser)
        {
            var cookieName = Handshake.OutlookAuthCookieName ?? ".ASPXAUTHOutlook";
            var old = Cookie(request, cookieName);
            if (old != null) _sessions.Remove(old);

            // Forms: the user named by PNBUID in the User-Agent, with a non-empty matching password.
            // Windows: the HTTP user, whatever password is posted.
            string password;
            fields.TryGetValue("password", out password);
            var user = Handshake.AuthenticationMode == WindowsMode ? windowsUser : FindUser(UserAgentDistinguishedName(request));
            if (Handshake.AuthenticationMode != WindowsMode && (user == null || string.IsNullOrEmpty(password) || password != user.Password))
            {
                response.AddHeader("Set-Cookie", cookieName + "=; Expires=Thu, 01 Jan 1970 00:00:00 GMT; Path=/");
                response.StatusCode = 401;
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _sessions[token] = user.Id;
            response.AddHeader("Set-Cookie", cookieName + "=" + token + "; Path=/; HttpOnly");
            WriteJson(response, Ok);
        }

        private User SessionUser(HttpListenerRequest request)
        {
            var token = Cookie(request, Handshake.OutlookAuthCookieName ?? ".ASPXAUTHOutlook");
            int id;
            return token != null && _sessions.TryGetValue(token, out id) ? _state.Users.FirstOrDefault(u => u.Id == id) : null;
        }

        private User BasicUser(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;

            // "DOMAIN\name:password" or "name:password"; name is the e-mail address or its local part.
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            var colon = pair.IndexOf(':');
            if (colon < 0) return null;
            var name = pair.Substring(0, colon);
            name = name.Substring(name.LastIndexOf('\\') + 1);
            var password = pair.Substring(colon + 1);
            return _state.Users.FirstOrDefault(u => u.Password == password && u.Email != null
                && (u.Email.Equals(name, StringComparison.OrdinalIgnoreCase) || u.Email.StartsWith(name + "@", StringComparison.OrdinalIgnoreCase)));
        }

        private User FindUser(string distinguishedName)
        {
            return _state.Users.FirstOrDefault(u => string.Equals(u.DistinguishedName, distinguishedName, StringComparison.OrdinalIgnoreCase));
        }

        private static string UserAgentDistinguishedName(HttpListenerRequest request)
        {
            var match = Regex.Match(request.UserAgent ?? "", @"PNBUID: (.*?)(?:; PNBATTR: |\)?$)");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string Cookie(HttpListenerRequest request, string name)
        {
            foreach (var part in (request.Headers["Cookie"] ?? "").Split(';'))
            {
                var equals = part.IndexOf('=');
                if (equals > 0 && part.Substring(0, equals).Trim() == name) return part.Substring(equals + 1).Trim();
            }
            return null;
        }

        #endregion

        #region Meetings

        // The meeting id, or a negative OutlookResponseCode; meeting is the one matched (the series
        // for an occurrence of it, also when that occurrence is deleted). An occurrence's global id
        // is its series' with the occurrence's date in it; a date that is none of the series'
        // occurrences matches nothing.
        private int Match(AppointmentId id, out Meeting meeting)
        {
            meeting = null;
            var keyed = _state.Meetings.Where(m => !string.IsNullOrEmpty(id.GlobalAppointmentId) && SameSeries(m.GlobalAppointmentId, id.GlobalAppointmentId)).ToList();
            if (keyed.Count == 0) keyed = _state.Meetings.Where(m => id.ApplicationGuid != Guid.Empty && m.ApplicationGuid == id.ApplicationGuid).ToList();

            var exact = keyed.Where(m => m.OccurrenceStart == id.Occurrence).ToList();
            var series = id.Occurrence.HasValue ? keyed.Where(m => m.OccurrenceStart == null).ToList() : new List<Meeting>();
            var matches = exact.Count > 0 ? exact : series;
            if (matches.Count == 0) return NotFound;
            if (matches.Count > 1) return Duplicate;
            if (exact.Count == 0 && IsOccurrenceId(id) && !matches[0].Occurrences.Contains(id.Occurrence.Value)) return NotFound;

            meeting = matches[0];
            return exact.Count == 0 && meeting.DeletedOccurrences.Contains(id.Occurrence.Value) ? DeletedOccurrence : meeting.Id;
        }

        private void Delete(AppointmentId id)
        {
            Meeting meeting;
            Match(id, out meeting);
            if (meeting == null) return;

            if (IsOccurrenceId(id) && meeting.OccurrenceStart == null)
            {
                if (!meeting.DeletedOccurrences.Contains(id.Occurrence.Value)) meeting.DeletedOccurrences.Add(id.Occurrence.Value);
            }
            else
            {
                // A series goes with the meetings of its changed occurrences.
                _state.Meetings.RemoveAll(m => m == meeting || meeting.OccurrenceStart == null && m.OccurrenceStart != null && SameSeries(m.GlobalAppointmentId, meeting.GlobalAppointmentId));
            }
        }

        private void Synchronize(SyncRequest sync)
        {
            switch (sync.Action)
            {
                case SyncAction.Update:
                    Update(sync.Appointment);
                    break;
                case SyncAction.Delete:
                case SyncAction.Cancel:
                    Delete(sync.Appointment.Id);
                    break;
                case SyncAction.Copy:
                    Meeting original, copy;
                    if (Match(sync.Appointment.Id, out original) <= 0) break;
                    if (Match(sync.AppointmentCopy.Id, out copy) <= 0 || copy.OccurrenceStart != sync.AppointmentCopy.Id.Occurrence)
                    {
                        copy = Clone(original, sync.AppointmentCopy.Id);
                    }
                    Apply(copy, sync.AppointmentCopy);
                    break;
            }
        }

        private void Update(AppointmentDescriptor appointment)
        {
            Meeting meeting;
            if (Match(appointment.Id, out meeting) <= 0) return;

            // A series master's id carries the series' start as its occurrence.
            var occurrence = appointment.Id.Occurrence;
            if (occurrence.HasValue && meeting.OccurrenceStart == null && appointment.IsOccurrence)
            {
                // An occurrence of a booked series: a changed occurrence gets a meeting of its own.
                var exception = Exception(appointment, occurrence.Value);
                if (exception == null) return;
                if (exception.IsDeleted)
                {
                    if (!meeting.DeletedOccurrences.Contains(occurrence.Value)) meeting.DeletedOccurrences.Add(occurrence.Value);
                    return;
                }
                meeting = Clone(meeting, appointment.Id);
            }
            Apply(meeting, appointment);
        }

        // Stores the appointment's effective subject, privacy, period and participants, moves the
        // bookings with the period, and records the series' occurrences; its changed and deleted
        // occurrences are updated as when each is saved in its own window.
        private void Apply(Meeting meeting, AppointmentDescriptor appointment)
        {
            var id = appointment.Id;
            var definition = appointment.Definition;
            var exception = id.Occurrence.HasValue ? Exception(appointment, id.Occurrence.Value) : null;
            var period = exception != null ? exception.Period
                : id.Occurrence.HasValue && appointment.IsOccurrence && appointment.Recurrence != null
                    ? Period.Of(id.Occurrence.Value, id.Occurrence.Value + (definition.Period.End.LocalTime - definition.Period.Start.LocalTime), definition.Period.Start.TimeZoneId)
                    : definition.Period;

            var startShift = period.Start.LocalTime - meeting.MeetingPeriod.Start.LocalTime;
            var endShift = period.End.LocalTime - meeting.MeetingPeriod.End.LocalTime;
            foreach (var booking in meeting.Bookings)
            {
                booking.Period = Period.Of(booking.Period.Start.LocalTime + startShift, booking.Period.End.LocalTime + endShift, period.Start.TimeZoneId);
            }

            meeting.Subject = exception != null ? exception.Subject : definition.Subject;
            meeting.IsPrivate = !definition.IsPublic;
            meeting.MeetingPeriod = period;
            meeting.OutlookParticipants = (exception != null ? exception.Participants : definition.Participants) ?? new List<JObject>();
            meeting.EntryId = id.EntryId;
            if (!string.IsNullOrEmpty(id.GlobalAppointmentId))
            {
                meeting.GlobalAppointmentId = meeting.OutlookEntryId = id.GlobalAppointmentId;
            }
            if (meeting.OccurrenceStart == null && !appointment.IsOccurrence)
            {
                meeting.Occurrences = appointment.Recurrence == null ? new List<DateTime>() : Occurrences(appointment.Recurrence, period.Start.LocalTime);
                foreach (var occurrence in (appointment.Recurrence?.Exceptions ?? new AppointmentData[0]).Where(e => e.OriginalStartTime != null))
                {
                    var occurrenceId = new AppointmentId
                    {
                        ApplicationGuid = id.ApplicationGuid,
                        EntryId = id.EntryId,
                        GlobalAppointmentId = GlobalId(id.GlobalAppointmentId, occurrence.OriginalStartTime.LocalTime),
                        OriginalOccurrenceStartTime = occurrence.OriginalStartTime
                    };
                    Update(new AppointmentDescriptor { Id = occurrenceId, Definition = definition, Recurrence = appointment.Recurrence, IsOccurrence = true });
                }
            }
        }

        private static AppointmentData Exception(AppointmentDescriptor appointment, DateTime occurrence)
        {
            if (!appointment.IsOccurrence || appointment.Recurrence == null || appointment.Recurrence.Exceptions == null) return null;
            return appointment.Recurrence.Exceptions.FirstOrDefault(e => e.OriginalStartTime != null && e.OriginalStartTime.LocalTime == occurrence);
        }

        // A new meeting for the appointment id, with the source's values and copies of its bookings
        // (Apply then moves them to the appointment's period).
        private Meeting Clone(Meeting source, AppointmentId id)
        {
            var nextBooking = _state.Meetings.SelectMany(m => m.Bookings).Select(b => b.Id).DefaultIfEmpty().Max();
            var meeting = new Meeting
            {
                Id = _state.Meetings.Select(m => m.Id).DefaultIfEmpty().Max() + 1,
                GlobalAppointmentId = id.GlobalAppointmentId,
                ApplicationGuid = id.ApplicationGuid,
                EntryId = id.EntryId,
                OccurrenceStart = id.Occurrence,
                Subject = source.Subject,
                IsPrivate = source.IsPrivate,
                OutlookEntryId = id.GlobalAppointmentId,
                MeetingPeriod = source.MeetingPeriod,
                OutlookParticipants = source.OutlookParticipants,
                Bookings = source.Bookings.Select(b => new Booking { Id = ++nextBooking, ResourceId = b.ResourceId, Quantity = b.Quantity, Period = b.Period }).ToList()
            };
            _state.Meetings.Add(meeting);
            return meeting;
        }

        // An occurrence of a series (its global id carries its date) is described at its own time,
        // with its own id.
        private MeetingDescription Describe(Meeting meeting, AppointmentId id)
        {
            var ofOccurrence = meeting.OccurrenceStart == null && IsOccurrenceId(id);
            var shift = ofOccurrence ? id.Occurrence.Value - meeting.MeetingPeriod.Start.LocalTime : TimeSpan.Zero;
            var booked = meeting.Bookings.Select(b => Shift(b, shift)).Select(b => new { Booking = b, Resource = _state.Resources.FirstOrDefault(r => r.Id == b.ResourceId) })
                .Where(x => x.Resource != null).ToList();
            var rooms = booked.Where(x => x.Resource.ResourceType == "Rooms").Select(x => x.Resource.Location).Distinct().ToArray();
            return new MeetingDescription
            {
                Subject = meeting.Subject,
                IsPrivate = meeting.IsPrivate,
                Location = rooms.Length == 0 ? null : string.Join(", ", rooms),
                OutlookEntryId = ofOccurrence ? id.GlobalAppointmentId : meeting.OutlookEntryId,
                MeetingPeriod = Shift(meeting.MeetingPeriod, shift),
                OutlookParticipants = meeting.OutlookParticipants,
                BookingInfo = booked.Select(x => new BookingDescription
                {
                    Id = x.Booking.Id,
                    Name = x.Resource.Name,
                    Quantity = x.Booking.Quantity,
                    BookingPeriod = PeriodText(x.Booking.Period),
                    Resource = x.Resource.WithAvailability(IsFree(x.Resource.Id, x.Booking.Period.Start.LocalTime, x.Booking.Period.End.LocalTime, meeting))
                }).ToList()
            };
        }

        private static Period Shift(Period period, TimeSpan shift)
        {
            return shift == TimeSpan.Zero ? period : Period.Of(period.Start.LocalTime + shift, period.End.LocalTime + shift, period.Start.TimeZoneId);
        }

        private static Booking Shift(Booking booking, TimeSpan shift)
        {
            return new Booking { Id = booking.Id, ResourceId = booking.ResourceId, Quantity = booking.Quantity, Period = Shift(booking.Period, shift) };
        }

        // The stored bookings of a meeting; a series' at each of its occurrences that is neither
        // deleted nor a meeting of its own.
        private IEnumerable<Booking> Bookings(Meeting meeting)
        {
            if (meeting.Occurrences.Count == 0) return meeting.Bookings;
            return meeting.Occurrences
                .Where(o => !meeting.DeletedOccurrences.Contains(o) && !_state.Meetings.Any(m => m.OccurrenceStart == o && SameSeries(m.GlobalAppointmentId, meeting.GlobalAppointmentId)))
                .SelectMany(o => meeting.Bookings.Select(b => Shift(b, o - meeting.MeetingPeriod.Start.LocalTime)));
        }

        // Outlook's global object id: an occurrence's has its date (year, month, day) in bytes 16 to
        // 19, its series' has zeros there.
        private static string GlobalId(string globalId, DateTime? occurrence)
        {
            var date = occurrence.HasValue ? (occurrence.Value.Year << 16) | (occurrence.Value.Month << 8) | occurrence.Value.Day : 0;
            return globalId == null || globalId.Length < 40 ? globalId : globalId.Substring(0, 32) + date.ToString("X8") + globalId.Substring(40);
        }

        private static bool SameSeries(string globalId, string otherGlobalId)
        {
            return GlobalId(globalId, null) == GlobalId(otherGlobalId, null);
        }

        // An occurrence's id, by its global id; a series master's carries the series' start too.
        private static bool IsOccurrenceId(AppointmentId id)
        {
            return id.Occurrence.HasValue && id.GlobalAppointmentId != GlobalId(id.GlobalAppointmentId, null);
        }

        // The original starts of a series' occurrences: the days from its first occurrence to the
        // pattern's end date that the pattern selects, up to its count; none for an endless one.
        private static List<DateTime> Occurrences(RecurrenceData pattern, DateTime first)
        {
            var occurrences = new List<DateTime>();
            var interval = Math.Max(1, pattern.Interval);
            var day = first.Date;
            while (!pattern.IsInfiniteRecurrence && day <= pattern.PatternEndDate.LocalTime.Date
                && (pattern.NumberOfOccurrences <= 0 || occurrences.Count < pattern.NumberOfOccurrences))
            {
                var months = (day.Year - first.Year) * 12 + day.Month - first.Month;
                var weekdays = Enumerable.Range(1, DateTime.DaysInMonth(day.Year, day.Month)).Select(d => new DateTime(day.Year, day.Month, d))
                    .Where(d => (pattern.DayOfWeekMask & (1 << (int)d.DayOfWeek)) != 0).ToList();
                var nth = pattern.Instance >= 5 ? weekdays.LastOrDefault() == day : weekdays.IndexOf(day) + 1 == pattern.Instance;
                var dayOfMonth = day.Day == Math.Min(pattern.DayOfMonth, DateTime.DaysInMonth(day.Year, day.Month));
                var inMonth = months % interval == 0 && (pattern.RecurrenceType < 5 || day.Month == pattern.MonthOfYear);
                if (pattern.RecurrenceType == 0 ? (day - first.Date).Days % interval == 0
                    : pattern.RecurrenceType == 1 ? weekdays.Contains(day) && ((day - first.Date).Days + (int)first.DayOfWeek) / 7 % interval == 0
                    : inMonth && (pattern.RecurrenceType == 2 || pattern.RecurrenceType == 5 ? dayOfMonth : nth))
                {
                    occurrences.Add(day + first.TimeOfDay);
                }
                day = day.AddDays(1);
            }
            return occurrences;
        }

        private static string PeriodText(Period period)
        {
            var start = period.Start.LocalTime;
            var end = period.End.LocalTime;
            return start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " - "
                + end.ToString(end.Date == start.Date ? "HH:mm" : "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Resources and updates

        // All resources; each is available when no stored booking of it overlaps [from, to)
        // (wall-clock times). ownerId names the booking user and does not narrow the list.
        private List<Resource> ResourceList(IDictionary<string, string> fields)
        {
            var from = ParseTime(fields.FirstOrDefault(f => f.Key.StartsWith("from", StringComparison.OrdinalIgnoreCase)).Value);
            var to = ParseTime(fields.FirstOrDefault(f => f.Key.StartsWith("to", StringComparison.OrdinalIgnoreCase)).Value);
            return _state.Resources.Select(r => r.WithAvailability(IsFree(r.Id, from, to, null))).ToList();
        }

        private bool IsFree(int resourceId, DateTime from, DateTime to, Meeting except)
        {
            return !_state.Meetings.Where(m => m != except).SelectMany(Bookings)
                .Any(b => b.ResourceId == resourceId && b.Period.Start.LocalTime < to && from < b.Period.End.LocalTime);
        }

        // The configured zip when the add-in's version (AV in the User-Agent) is older than it;
        // otherwise an empty answer, which the add-in reads as "no update".
        private void WriteUpdate(HttpListenerRequest request, HttpListenerResponse response)
        {
            var settings = _state.Settings;
            var file = string.IsNullOrEmpty(settings.UpdateFile) ? null : Path.Combine(_seedFolder, settings.UpdateFile);
            var current = Regex.Match(request.UserAgent ?? "", @"AV ([0-9.]+)");
            var upToDate = current.Success && !string.IsNullOrEmpty(settings.UpdateVersion)
                && new Version(current.Groups[1].Value) >= new Version(settings.UpdateVersion);

            var bytes = file != null && File.Exists(file) && !upToDate ? File.ReadAllBytes(file) : new byte[0];
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        #endregion

        #region Request and response bodies

        // Form fields (or the top-level fields of a JSON object), keys matched in any case.
        private static IDictionary<string, string> ReadFields(string body)
        {
            if (body.TrimStart().StartsWith("{"))
            {
                var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                return new Dictionary<string, string>(json, StringComparer.OrdinalIgnoreCase);
            }

            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                fields[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
            }
            return fields;
        }

        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        // The DN field's key is the post data's choice: "distinguishedName", else the only field.
        private static string DistinguishedNameField(IDictionary<string, string> fields)
        {
            string dn;
            return fields.TryGetValue("distinguishedName", out dn) ? dn : fields.Count == 1 ? fields.Values.First() : null;
        }

        private static AppointmentId FormAppointmentId(IDictionary<string, string> fields)
        {
            string guid, entryId, globalId, occurrence, zone;
            fields.TryGetValue("AppointmentId.ApplicationGuid", out guid);
            fields.TryGetValue("AppointmentId.EntryId", out entryId);
            fields.TryGetValue("AppointmentId.GlobalAppointmentId", out globalId);
            fields.TryGetValue("AppointmentId.OriginalOccurrenceStartTime.LocalTime", out occurrence);
            fields.TryGetValue("AppointmentId.OriginalOccurrenceStartTime.TimeZoneId", out zone);

            Guid applicationGuid;
            Guid.TryParse(guid ?? "", out applicationGuid);
            return new AppointmentId
            {
                ApplicationGuid = applicationGuid,
                EntryId = entryId,
                GlobalAppointmentId = globalId,
                OriginalOccurrenceStartTime = string.IsNullOrEmpty(occurrence) ? null : new ZonedTime { LocalTime = ParseTime(occurrence), TimeZoneId = zone }
            };
        }

        private static DateTime ParseTime(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static void WriteJson(HttpListenerResponse response, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        #endregion
    }
}
