// Stand-in for Outlook, written from the add-in's calls: the recurrence pattern of a series and its
// exceptions (changed or deleted occurrences).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace OutlookStandIn
{
    /// <summary>
    /// Outlook's RecurrencePattern of a series master. Its start, times and duration are the master's;
    /// every change raises the master's PropertyChange("IsRecurring"), as Outlook's recurrence dialog does.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RecurrencePattern
    {
        private static readonly DateTime NoEnd = new DateTime(4501, 12, 31);

        [JsonProperty] private int _type, _interval, _dayOfWeekMask, _dayOfMonth, _monthOfYear, _instance, _occurrences;
        [JsonProperty] private bool _noEndDate = true, _regenerate, _endByCount;
        [JsonProperty] private DateTime _endDate;

        internal RecurrencePattern()
        {
        }

        internal AppointmentItem Master { get; set; }

        /// <summary>OlRecurrenceType: 0 daily, 1 weekly, 2 monthly, 3 month-nth, 5 yearly, 6 year-nth. Setting it resets the other fields from the start.</summary>
        public int RecurrenceType { get { return _type; } set { Change(() => SetDefaults(value)); } }

        /// <summary>Days, weeks or months (yearly patterns count months: 12 a year).</summary>
        public int Interval { get { return _interval; } set { Change(() => _interval = value); } }

        /// <summary>OlDaysOfWeek: Sunday 1, Monday 2, ... Saturday 64.</summary>
        public int DayOfWeekMask { get { return _dayOfWeekMask; } set { Change(() => _dayOfWeekMask = value); } }

        public int DayOfMonth { get { return _dayOfMonth; } set { Change(() => _dayOfMonth = value); } }

        public int MonthOfYear { get { return _monthOfYear; } set { Change(() => _monthOfYear = value); } }

        /// <summary>1..4, or 5 for the last, of the month-nth and year-nth patterns.</summary>
        public int Instance { get { return _instance; } set { Change(() => _instance = value); } }

        public bool Regenerate { get { return _regenerate; } set { Change(() => _regenerate = value); } }

        public bool NoEndDate { get { return _noEndDate; } set { Change(() => _noEndDate = value); } }

        public DateTime PatternStartDate
        {
            get { return Master.Start.Date; }
            set { Master.Start = value.Date + Master.Start.TimeOfDay; Change(() => { }); }
        }

        /// <summary>4501-12-31 without an end; with a count, the date of the last occurrence.</summary>
        public DateTime PatternEndDate
        {
            get
            {
                lock (Master.Sync) return _noEndDate ? NoEnd : _endByCount ? Dates().Select(d => d.Date).LastOrDefault() : _endDate;
            }
            set
            {
                Change(() =>
                {
                    _endDate = value.Date;
                    _endByCount = _noEndDate = false;
                });
            }
        }

        /// <summary>0 without an end; with an end date, the number of occurrences until then.</summary>
        public int Occurrences
        {
            get
            {
                lock (Master.Sync) return _noEndDate ? 0 : _endByCount ? _occurrences : Dates().Count();
            }
            set
            {
                Change(() =>
                {
                    _occurrences = value;
                    _endByCount = true;
                    _noEndDate = false;
                });
            }
        }

        /// <summary>The start of the first occurrence (the time of day is what counts).</summary>
        public DateTime StartTime
        {
            get { return Master.Start; }
            set { Master.Start = Master.Start.Date + value.TimeOfDay; Change(() => { }); }
        }

        /// <summary>The end of the first occurrence (the time of day is what counts).</summary>
        public DateTime EndTime
        {
            get { return Master.End; }
            set
            {
                var end = Master.Start.Date + value.TimeOfDay;
                Master.End = end < Master.Start ? end.AddDays(1) : end;
                Change(() => { });
            }
        }

        /// <summary>Minutes.</summary>
        public int Duration
        {
            get { return Master.Duration; }
            set { Master.Duration = value; Change(() => { }); }
        }

        public Exceptions Exceptions { get { return new Exceptions(Master); } }

        /// <summary>The occurrence (or exception) starting at that local date and time; throws when there is none.</summary>
        public AppointmentItem GetOccurrence(DateTime startDate)
        {
            return Master.OccurrenceAt(DateTime.SpecifyKind(startDate, DateTimeKind.Unspecified));
        }

        /// <summary>The original starts of the occurrences, in order (unbounded without an end date).</summary>
        internal IEnumerable<DateTime> Dates()
        {
            var first = Master.Start;
            var end = _noEndDate || _endByCount ? NoEnd : _endDate;
            var count = 0;
            for (var day = first.Date; day <= end && (!_endByCount || count < _occurrences); day = day.AddDays(1))
            {
                if (Matches(day, first.Date))
                {
                    count++;
                    yield return day + first.TimeOfDay;
                }
            }
        }

        /// <summary>The first occurrences and exceptions of the series that are not deleted.</summary>
        internal List<AppointmentItem> FirstOccurrences(int count)
        {
            lock (Master.Sync)
            {
                return Dates().Where(d => Master.FindException(d) == null || !Master.FindException(d).Deleted)
                    .Take(count).Select(Master.Occurrence).ToList();
            }
        }

        /// <summary>Whether the series ends after a count of occurrences (else on a date, or never).</summary>
        internal bool EndsByCount { get { return _endByCount; } }

        /// <summary>A pattern of this type from the master's start, ending after a count, else on a date, else never.</summary>
        internal void Define(int type, int occurrences, DateTime? endDate)
        {
            SetDefaults(type);
            _occurrences = occurrences;
            _endByCount = occurrences > 0;
            _endDate = endDate.GetValueOrDefault().Date;
            _noEndDate = !_endByCount && endDate == null;
        }

        /// <summary>The fields Outlook gives a pattern of this type from the master's start.</summary>
        internal void SetDefaults(int type)
        {
            var start = Master.Start;
            _type = type;
            _interval = type >= 5 ? 12 : 1;
            _dayOfWeekMask = type == 0 || type == 2 || type == 5 ? 0 : 1 << (int)start.DayOfWeek;
            _dayOfMonth = type == 2 || type == 5 ? start.Day : 0;
            _monthOfYear = type >= 5 ? start.Month : 0;
            _instance = type == 3 || type == 6 ? Math.Min(5, (start.Day - 1) / 7 + 1) : 0;
        }

        private void Change(Action change)
        {
            Master.Update(d =>
            {
                change();
                return Master.Reset();
            }, "IsRecurring");
        }

        private bool Matches(DateTime day, DateTime first)
        {
            var months = (day.Year - first.Year) * 12 + day.Month - first.Month;
            var interval = Math.Max(1, _interval);
            var dayOfMonth = Math.Min(_dayOfMonth, DateTime.DaysInMonth(day.Year, day.Month));
            switch (_type)
            {
                case 0: return (day - first).Days % interval == 0;
                case 1: return (day - first.AddDays(-(int)first.DayOfWeek)).Days / 7 % interval == 0 && HasDay(day);
                case 2: return months % interval == 0 && day.Day == dayOfMonth;
                case 3: return months % interval == 0 && IsNth(day);
                case 5: return months % interval == 0 && day.Month == _monthOfYear && day.Day == dayOfMonth;
                case 6: return months % interval == 0 && day.Month == _monthOfYear && IsNth(day);
                default: return false;
            }
        }

        private bool HasDay(DateTime day)
        {
            return (_dayOfWeekMask & (1 << (int)day.DayOfWeek)) != 0;
        }

        private bool IsNth(DateTime day)
        {
            var days = Enumerable.Range(1, DateTime.DaysInMonth(day.Year, day.Month)).Select(d => new DateTime(day.Year, day.Month, d)).Where(HasDay).ToList();
            return days.Count > 0 && (_instance >= 5 ? days.Last() == day.Date : days.IndexOf(day.Date) + 1 == _instance);
        }
    }

    /// <summary>Outlook's Exceptions of a series, by original date.</summary>
    public class Exceptions : IEnumerable
    {
        private readonly List<RecurrenceException> _exceptions;

        internal Exceptions(AppointmentItem master)
        {
            lock (master.Sync) _exceptions = master.Data.Exceptions.Select(e => new RecurrenceException(master, e)).ToList();
        }

        public int Count { get { return _exceptions.Count; } }

        /// <summary>1-based.</summary>
        public RecurrenceException Item(int index)
        {
            return _exceptions[index - 1];
        }

        public IEnumerator GetEnumerator()
        {
            return _exceptions.GetEnumerator();
        }
    }

    /// <summary>Outlook's Exception: a changed or deleted occurrence of a series.</summary>
    public class RecurrenceException
    {
        private readonly AppointmentItem _master;

        internal RecurrenceException(AppointmentItem master, ExceptionData data)
        {
            _master = master;
            OriginalDate = data.OriginalDate;
            Deleted = data.Deleted;
        }

        /// <summary>The original local start (date and time) of the occurrence.</summary>
        public DateTime OriginalDate { get; private set; }

        public bool Deleted { get; private set; }

        /// <summary>The exception item (the same instance GetOccurrence gives); throws for a deleted occurrence.</summary>
        public AppointmentItem AppointmentItem
        {
            get
            {
                if (Deleted) throw new InvalidOperationException("The occurrence was deleted");
                return _master.Occurrence(OriginalDate);
            }
        }
    }
}
