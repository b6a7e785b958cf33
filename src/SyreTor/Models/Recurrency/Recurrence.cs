using System;
using System.Collections;
using System.Collections.Generic;
using SyreTor.Models.Recurrency.Engine;

namespace SyreTor.Models.Recurrency
{
    /// <summary>
    /// The occurrences of a series, in order: each day the pattern picks from the template's date
    /// on, at the template's time of day and with its length. The series ends after the end date
    /// (a date; its time of day is ignored) or after a number of occurrences.
    /// </summary>
    public class Recurrence : IEnumerable<DateTimeRange>
    {
        private readonly OccurenceTemplate _template;
        private readonly RecurrencePattern _pattern;
        private readonly DateTime _endDate;
        private readonly int _numberOfOccurrences;

        public Recurrence(OccurenceTemplate template, RecurrencePattern pattern, DateTime endDate)
            : this(template, pattern, endDate, int.MaxValue)
        {
        }

        public Recurrence(OccurenceTemplate template, RecurrencePattern pattern, int numberOfOccurrences)
            : this(template, pattern, DateTime.MaxValue, numberOfOccurrences)
        {
        }

        private Recurrence(OccurenceTemplate template, RecurrencePattern pattern, DateTime endDate, int numberOfOccurrences)
        {
            if (template == null) throw new ArgumentNullException("template");
            if (pattern == null) throw new ArgumentNullException("pattern");

            _template = template;
            _pattern = pattern;
            _endDate = endDate;
            _numberOfOccurrences = numberOfOccurrences;
        }

        public IEnumerator<DateTimeRange> GetEnumerator()
        {
            return OccurrenceGenerator.Generate(_template.Period, _pattern, _endDate.Date, _numberOfOccurrences).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
