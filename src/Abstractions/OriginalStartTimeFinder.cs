/*
 * Works out when a recurring appointment occurrence or exception was first scheduled in its
 * series, before it was moved. GetOriginalOccurenceStartTime handles the simple states itself: no
 * result for non-recurring items, and the item's own start for masters and for saved plain
 * occurrences. Every other state goes to a nested finder. The finder owns the item's recurrence
 * pattern for one lookup and disposes it afterwards. It tries cheaper sources first: the pattern's
 * time of day on the item's date, then MAPI properties, then scanning the pattern day by day.
 * Failures are logged, and the caller gets a fallback start instead of an exception.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Tallerel;
using QuabeLio.Descriptors;

namespace QuabeLio.Abstractions
{
    internal class OriginalStartTimeFinder
    {
        private readonly OutlookAppointmentItem _item;

        public OriginalStartTimeFinder(OutlookAppointmentItem item)
        {
            _item = item;
        }

        /// <summary>
        /// Returns null only when the item is not recurring. Every other state produces a start,
        /// converted to a time zone by one of the branches below.
        /// </summary>
        public DateTimeWithZone? GetOriginalOccurenceStartTime(DateTimeRange originalAppointmentPeriod)
        {
            if (_item.RecurrenceState == RecurrenceState.ApptNotRecurring)
                return null;

            // A series master's own start is already the original start of the series, so no
            // lookup is needed.
            if (_item.RecurrenceState == RecurrenceState.ApptMaster)
                return _item.Start.InTimeZone(_item.StartTimeZone);

            // An unsaved occurrence may have been moved in memory, so it falls through to the full
            // search. A saved one prefers the caller's period, read in the local zone.
            if (_item.RecurrenceState == RecurrenceState.ApptOccurrence && _item.Saved)
            {
                return originalAppointmentPeriod != null
                    ? originalAppointmentPeriod.Start.InTimeZone(TimeZoneInfoHelper.Local)
                    : _item.Start.InTimeZone(_item.StartTimeZone);
            }

            // Exceptions, unsaved occurrences and any other state, such as Closed, take the search
            // path.
            return FindOriginalOccurenceStartTime(originalAppointmentPeriod);
        }

        /// <summary>
        /// Disposing the finder at the end of the using block also disposes the recurrence pattern
        /// it fetched. Any exception is logged, and the caller's period start is returned in the
        /// local zone.
        /// </summary>
        protected DateTimeWithZone FindOriginalOccurenceStartTime(DateTimeRange originalAppointmentPeriod)
        {
            try
            {
                using (var occurrenceExceptionFinder = new OccurrenceExceptionFinder(_item))
                    return occurrenceExceptionFinder.GetOriginalOccurrenceStart(originalAppointmentPeriod).InLocalTimeZone();
            }
            catch (Exception err)
            {
                Log.Error(OutlookServiceLogEvents.FailedToParseRecurrenceState,
                    "Error parsing recurrenceState: ", err);
                return originalAppointmentPeriod.Start.InLocalTimeZone();
            }
        }

        /// <summary>
        /// Runs the ordered search for one item. Create it, call GetOriginalOccurrenceStart, then
        /// dispose it so the pattern is released.
        /// </summary>
        private class OccurrenceExceptionFinder : DisposableObject
        {
            private readonly OutlookAppointmentItem _item;
            private readonly OutlookRecurrencePattern _recurrencePattern;

            public OccurrenceExceptionFinder(OutlookAppointmentItem item)
            {
                _item = item;
                // The pattern is fetched once here and reused by every step, including the scans
                // and TestForIdentity.
                _recurrencePattern = item.GetRecurrencePattern();
            }

            public DateTime GetOriginalOccurrenceStart(DateTimeRange originalAppointmentPeriod)
            {
                // Keeps the item's date but uses the series' time of day. For example, an item
                // moved to 14:00 in a pattern that starts at 09:00 gives that same day at 09:00.
                // This finds occurrences that were only moved within their own day.
                var guessedOccurenceStart = _item.Start.Date.Add(_recurrencePattern.StartTime.LocalTime.TimeOfDay);
                
                if (_recurrencePattern.IsOccurrence(guessedOccurenceStart.InLocalTimeZone()))
                    return guessedOccurenceStart;

                if (_item.RecurrenceState == RecurrenceState.ApptException)
                {
                    var exceptionReplaceTime = _item.MAPIExceptionReplaceTime;
                    // A default DateTime counts as "not set", the same as no value.
                    if (exceptionReplaceTime.HasValue && exceptionReplaceTime != default(DateTime))
                        return exceptionReplaceTime.Value;
                }


                var swOverall = Stopwatch.StartNew();
                try
                {
                    var recurrenceState = _item.MAPIRecurrenceState;
                    if (!string.IsNullOrEmpty(recurrenceState))
                    {
                        // Only an exception whose current start exactly equals the item's start
                        // counts as a match.
                        var exception = RecurrencePatternParser.Parse(recurrenceState).Exceptions.FirstOrDefault(x => x.CurrentStartTime == _item.Start);
                        if (exception != null)
                            return exception.OriginalStartTime;
                    }
                    
                }
                catch (Exception err)
                {
                    // Parse or MAPI errors are logged and swallowed, so the search goes on to the
                    // day-by-day scan.
                    Log.Error(UncategorizedLogEvents.Uncategorized_571,
                        "An error occurred while querying MAPI recurrence pattern to obtain original start of occurrence exception",
                        err);
                }
                swOverall.Stop();
                Log.Info(OutlookServiceLogEvents.MapiQuery, 
                    "Querying MAPI recurrence pattern to obtain original start of occurrence exception",
                    new { ElapsedMs = swOverall.ElapsedMilliseconds });

                Log.Info(UncategorizedLogEvents.Uncategorized_268, 
                    "Querying MAPI recurrence pattern to obtain original start of occurrence exception didn't yield a result. Using OOM recurrence pattern instead...");
                // Reset then Start reuses the same stopwatch, so the next timing log covers only
                // the scanning step.
                swOverall.Reset();
                swOverall.Start();
                // Scanning forwards runs only when the backwards scan returns nothing.
                var guess = ScanBackwards(guessedOccurenceStart);
                if (guess != null)
                    return guess.Value;

                guess = ScanForwards(guessedOccurenceStart);
                if (guess != null)
                    return guess.Value;

                Log.Error(UncategorizedLogEvents.Uncategorized_572,
                    "Occurrence has been rescheduled to another day, but the occurrence start time could not be reliably detected.");
                swOverall.Stop();
                Log.Info(OutlookServiceLogEvents.OomQuery, "Querying OOM recurrence pattern to obtain original start of occurrence exception",
                    new { ElapsedMs = swOverall.ElapsedMilliseconds });
                // This is the last resort when every source has failed.
                return originalAppointmentPeriod != null
                    ? originalAppointmentPeriod.Start
                    : guessedOccurenceStart;
            }

            protected override void ReleaseManagedResources()
            {
                _recurrencePattern.Dispose();
            }

            /// <summary>
            /// Steps back one day at a time and tests each day for an occurrence at its time of
            /// day. The loop is checked before each step, so the last day tested can be one day
            /// past the cutoff or the pattern's start date. The first occurrence found decides the
            /// result: it is returned if TestForIdentity confirms it, and otherwise null is
            /// returned without looking further.
            /// </summary>
            private DateTime? ScanBackwards(DateTime start)
            {
                var cutoff = start.AddDays(-GetMaximumIntervalDays()).Date;
                while (start.Date >= cutoff && start.Date >= _recurrencePattern.PatternStartDate.LocalTime)
                {
                    start = start.AddDays(-1);
                    if (_recurrencePattern.IsOccurrence(start.InLocalTimeZone()))
                    {
                        return TestForIdentity(start) ? start : (DateTime?)null;
                    }
                }
                return null;
            }

            private DateTime? ScanForwards(DateTime start)
            {
                // Unlike the backwards scan, this cutoff keeps its time of day. The scan stops at
                // the cutoff or at the pattern's end date, and the first occurrence found decides
                // the result in the same way.
                var cutoff = start.AddDays(GetMaximumIntervalDays());

                while (start.Date <= cutoff && start.Date <= _recurrencePattern.PatternEndDate.LocalTime)
                {
                    start = start.AddDays(1);

                    if (_recurrencePattern.IsOccurrence(start.InLocalTimeZone()))
                    {
                        return TestForIdentity(start) ? start : (DateTime?)null;
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks whether the candidate occurrence is the same appointment as _item. For plain
            /// occurrences it compares the native occurrence's Start, read by reflection, with the
            /// item's start. For other states it matches exceptions by original date plus the
            /// pattern's time of day, then compares the native item by reference. Errors are logged
            /// and count as no match.
            /// </summary>
            private bool TestForIdentity(DateTime start)
            {
                if (_item.RecurrenceState == RecurrenceState.ApptOccurrence)
                {
                    object nativeOccurrence = null;
                    try
                    {
                        nativeOccurrence = _recurrencePattern.GetNativeOccurrence(start);
                        return ReflectionExtensions.GetProperty<DateTime>(nativeOccurrence, "Start") == _item.Start;
                    }
                    catch (Exception err)
                    {
                        Log.Error(UncategorizedLogEvents.Uncategorized_573, "An error occurred while retrieving native occurrence from recurrence pattern:", err);
                    }
                    finally
                    {
                        // The native COM wrapper is released here whether or not the comparison
                        // succeeded, so the native object is not held.
                        if (nativeOccurrence != null && MarshalExt.IsComObject(nativeOccurrence))
                            Marshal.ReleaseComObject(nativeOccurrence);
                    }
                }
                else
                {
                    foreach (var occurrenceExceptionData in _recurrencePattern.Exceptions)
                    {
                        if (occurrenceExceptionData.OriginalDate == start.Date.Add(_recurrencePattern.StartTime.LocalTime.TimeOfDay))
                        {
                            object nativeException = null;

                            try
                            {
                                nativeException = occurrenceExceptionData.GetNativeAppointmentItem();
                                // Comparing object with == checks reference identity, so the match
                                // holds only if both expressions give the same object.
                                if (nativeException == _item.Item)
                                    return true;
                            }
                            catch (Exception err)
                            {
                                Log.Error(UncategorizedLogEvents.Uncategorized_574, 
                                    "An error occurred while testing retrieving native occurrence exception from recurrence pattern:", err);
                            }
                            finally
                            {
                                if (nativeException != null && MarshalExt.IsComObject(nativeException))
                                    Marshal.ReleaseComObject(nativeException);
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Sets how far the scans may reach, at twice the longest gap between occurrences.
            /// Weekly with interval 2 gives 14 days, doubled to 28. Monthly with interval 1 gives
            /// 31, doubled to 62. A weekly interval of 0 is treated as 1, giving 14. Other types or
            /// a non-positive result fall back to 366, doubled to 732.
            /// </summary>
            private int GetMaximumIntervalDays()
            {
                int maxIntervalDays = 0;
                switch (_recurrencePattern.RecurrenceType)
                {
                    case RecurrenceType.RecursDaily:
                        maxIntervalDays = _recurrencePattern.Interval;
                        break;
                    case RecurrenceType.RecursWeekly:
                        var interval = _recurrencePattern.Interval;
                        if (interval <= 0)
                            interval = 1;
                        maxIntervalDays = interval * 7;
                        break;
                    case RecurrenceType.RecursMonthly:
                    case RecurrenceType.RecursMonthNth:
                        maxIntervalDays = _recurrencePattern.Interval * 31;
                        break;
                    case RecurrenceType.RecursYearly:
                    case RecurrenceType.RecursYearNth:
                        maxIntervalDays = 366 * _recurrencePattern.Interval;
                        break;
                }
                if (maxIntervalDays <= 0)
                    maxIntervalDays = 366;
                return maxIntervalDays * 2;
            }
        }
    }
}
