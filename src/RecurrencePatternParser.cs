/*
 * Decodes a recurrence definition held as a string of hex digits into pattern properties, then
 * tests dates against that pattern. Each byte is two hex digits, and multi-byte integers are
 * stored low byte first. Parse builds the object, and ParseRecurrencePattern reads the fields in a
 * fixed order, because the recurrence type sets typeSpecificOffset and the two exception counts
 * shift every later field through GetOffset. Deleted and changed instances are paired by date into
 * ExceptionInfoRecord objects, which the Exceptions property exposes. IsOccurrence picks a nested
 * AbstractRecurrenceType subclass for the RecurrenceType; that subclass first runs WithinPattern
 * and then its own FitsPattern rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuabeLio.Descriptors;

namespace QuabeLio
{
    public class RecurrencePatternParser
    {
        /// <summary>
        /// One bit per kind of change; ParseExtendedExceptionStructures maps character positions 0
        /// to 7, 9 and 10 of a flag string onto these bits.
        /// </summary>
        [Flags]
        private enum ChangeHighlightFlags
        {
            None = 0x0,
            AppointmentStartWholeChanged = 0x1,
            AppointmentEndWholeChanged = 0x2,
            RecurrencePatternChanged = 0x4,
            LocationChanged = 0x8,
            SubjectChanged = 0x10,
            RequiredAttendeesChanged = 0x20,
            OptionalAttendeesChanged = 0x40,
            BodyChanged = 0x80,
            ResponseRequestedOrReplyRequestedChanged = 0x100,
            AppointmentNotAllowProposeChanged = 0x200,
        }

        /// <summary>
        /// Tested against the two-byte flag value read for each changed exception; each set bit
        /// means one more field follows in that record, so ParseExceptionInfoStructures must test
        /// them in the record's field order to keep its offset right.
        /// </summary>
        [Flags]
        private enum OverrideFlags
        {
            None = 0x0,
            Subject = 0x1,
            MeetingType = 0x2,
            ReminderDelta = 0x4,
            Reminder = 0x8,
            Location = 0x10,
            BusyStatus = 0x20,
            Attachment = 0x40,
            SubType = 0x80,
            ApptColor = 0x100,
            ExceptionalBody = 0x200,
        }

        /// <summary>
        /// Chosen from an eight-digit hex field; any value other than "00003009" maps to x00003008.
        /// </summary>
        private enum WriterVersion2
        {
            x00003008 = 0,
            x00003009 = 1,
        }

        /// <summary>
        /// Internal form of one exception: deleted ones carry only OriginalStartTime, while changed
        /// ones also carry Period, OverrideFlags and, with a subject override, AlternateSubject.
        /// </summary>
        private class ExceptionInfoRecord
        {
            public DateTime OriginalStartTime;
            public DateTimeRange Period;
            public string AlternateSubject;

            public OverrideFlags OverrideFlags;

            public bool Deleted;
        }

        /// <summary>
        /// Upper-cased copy of the input, so comparisons with hex literals such as "0A" or
        /// "00003009" do not depend on letter case; every read indexes it by character, not by
        /// byte.
        /// </summary>
        private readonly string _recurrenceState;

        /// <summary>
        /// Extra hex characters taken by the type-specific fields after byte 18: 8 for one
        /// four-byte field, 16 for two, 0 for none. SetRecurrenceType sets it and GetOffset adds it
        /// to every offset past 18.
        /// </summary>
        private int typeSpecificOffset;

        /// <summary>
        /// Counts of the deleted-instance and modified-instance date lists; each entry is four
        /// bytes, so GetOffset adds 8 characters per entry to fields after bytes 34 and 38
        /// respectively. Both must be read before any later offset is computed.
        /// </summary>
        private int numberOfExceptions;
        private int numberOfChangedExceptions;

        private DayOfWeek firstDayOfWeek;

        private WriterVersion2 writerVersion2;

        /// <summary>
        /// Only Parse sets this, and it sets false, so ParseExceptions does not reach
        /// ParseExtendedExceptionStructures through Parse.
        /// </summary>
        private bool ShouldParseExtendedExceptionStructures { get; set; }


        /// <summary>
        /// Filled by ParseExceptionInfoStructures in the order of the deleted-instance list, one
        /// record per listed date; a changed record is kept only when its original date also
        /// appears in that list.
        /// </summary>
        private readonly List<ExceptionInfoRecord> _exceptions = new List<ExceptionInfoRecord>();

        internal DayOfWeek FirstDayOfWeek
        {
            get { return firstDayOfWeek; }
        }

        public int DayOfMonth { get; private set; }

        public DaysOfWeek DayOfWeekMask { get; private set; }

        /// <summary>
        /// Whole minutes between StartTime and EndTime, truncated; a 09:00 start and a 10:30 end
        /// give 90.
        /// </summary>
        public int Duration
        {
            get { return (int) EndTime.Subtract(StartTime).TotalMinutes; }
        }

        public DateTime EndTime { get; private set; }

        public IEnumerable<ExceptionInfo> Exceptions
        {
            get
            {

                // Select is lazy, so each enumeration builds new ExceptionInfo objects from the
                // records; deleted records have no Period and report default(DateTime) as
                // CurrentStartTime.
                return _exceptions.Select(x =>
                {
                    DateTime currentStartTime = default(DateTime);

                    if (!x.Deleted)
                    {
                        currentStartTime = x.Period.Start;
                    }

                    return new ExceptionInfo
                    {
                        IsDeleted = x.Deleted,
                        OriginalStartTime = x.OriginalStartTime,
                        CurrentStartTime = currentStartTime,
                        AlternateSubject = x.AlternateSubject
                    };

                });
            }
        }

        public int Instance { get; private set; }

        public int Interval { get; private set; }

        public int MonthOfYear { get; private set; }

        public bool NoEndDate { get; private set; }

        public int Occurrences { get; private set; }

        public DateTime PatternEndDate { get; private set; }

        public DateTime PatternStartDate { get; private set; }

        public RecurrenceType RecurrenceType { get; private set; }

        public bool Regenerate { get; private set; }

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// A null input throws ArgumentNullException before anything is read; no decoding happens
        /// until ParseRecurrencePattern runs.
        /// </summary>
        private RecurrencePatternParser(string recurrenceState)
        {
            if (recurrenceState == null)
            {
                throw new ArgumentNullException("recurrenceState");
            }

            _recurrenceState = recurrenceState.ToUpper();
        }

        /// <summary>
        /// Constructs the parser, disables the extended exception pass and decodes everything
        /// eagerly before returning. Short or malformed input surfaces here as exceptions from
        /// string.Substring or from Convert's hex parsing.
        /// </summary>
        public static RecurrencePatternParser Parse(string recurrenceState)
        {
            RecurrencePatternParser parser = new RecurrencePatternParser(recurrenceState)
            {
                ShouldParseExtendedExceptionStructures = false
            };

            parser.ParseRecurrencePattern();

            return parser;
        }

        /// <summary>
        /// Order matters. ParseRecurrenceType runs first because it sets typeSpecificOffset.
        /// ParseNumberOfExceptions must come before ParseNumberOfChangedExceptions, and both must
        /// come before every read at byte 42 or later, because GetOffset includes those counts.
        /// ParseStartTime must come before ParseExceptions, which uses StartTime's time of day.
        /// </summary>
        private void ParseRecurrencePattern()
        {
            ParseRecurrenceType();

            ParseInterval();

            ParseRegenerating();

            if (RecurrenceType == RecurrenceType.RecursWeekly && !Regenerate)
            {
                // GetOffset(18) adds no type-specific shift, so GetOffset(18) + 8 is byte 22, the
                // first type-specific field; here it holds the day-of-week bit mask. Enum.Parse on
                // the numeric string accepts any number, including combined bits.
                int dayOfWeekmask = GetUlong(GetOffset(18) + 8);
                DayOfWeekMask = (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), dayOfWeekmask.ToString());
            }

            if (RecurrenceType == RecurrenceType.RecursMonthly)
            {
                // For the plain monthly type, the same byte-22 field holds the day of the month
                // instead of a mask.
                DayOfMonth = GetUlong(GetOffset(18) + 8);
            }

            if (RecurrenceType == RecurrenceType.RecursMonthNth || RecurrenceType == RecurrenceType.RecursYearNth)
            {
                int dayOfWeekmask = GetUlong(GetOffset(18) + 8);
                DayOfWeekMask = (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), dayOfWeekmask.ToString());
                // The nth types have a second four-byte field at byte 26 (GetOffset(18) + 16)
                // holding the instance number; later code treats 5 as the last occurrence in the
                // month.
                Instance = GetUlong(GetOffset(18) + 16);

                if (RecurrenceType == RecurrenceType.RecursYearNth)
                {
                    // Byte 10 holds the minutes from the start of a year to the pattern's month;
                    // SetMonthOfYear turns that into a month number.
                    SetMonthOfYear(GetUlong(GetOffset(10)));
                }
            }

            if (RecurrenceType == RecurrenceType.RecursYearly)
            {
                SetMonthOfYear(GetUlong(GetOffset(10)));

                DayOfMonth = GetUlong(GetOffset(18) + 8);
            }

            // From here on, offsets lie past byte 18, so each read is shifted by
            // typeSpecificOffset; for a weekly pattern, byte 26 is read at character 52 + 8 = 60.
            ParseNumberOfOccurrences();

            ParsePatternTermination();

            // The deleted count at byte 34 is shifted only by the type-specific fields, and
            // ParseNumberOfChangedExceptions at byte 38 then needs this count for its own offset.
            ParseNumberOfExceptions();

            ParseNumberOfChangedExceptions();

            ParseFirstDayOfWeek();

            ParsePatternStartDate();

            ParsePatternEndDate();

            ParseStartTime();

            ParseEndTime();

            ParseWriterVersion2();

            ParseExceptions();
        }

        private void ParseEndTime()
        {
            SetEndTime(GetUlong(GetOffset(62)));
        }

        private void ParseStartTime()
        {
            // StartTime and EndTime are minute counts added to the base date in SetStartTime; 540
            // gives 09:00. Later code uses only their time of day and their difference.
            SetStartTime(GetUlong(GetOffset(58)));
        }

        private void ParseWriterVersion2()
        {
            // The eight hex characters are a four-byte value stored low byte first;
            // ConvertReversedString flips the byte order so it reads as written, for example
            // "09300000" becomes "00003009".
            SetWriterVersion2(ConvertReversedString(Substring(GetOffset(54), 8)));
        }

        private void ParsePatternEndDate()
        {
            SetPatternEndDate(GetUlong(GetOffset(46)));
        }

        private void ParsePatternStartDate()
        {
            SetPatternStartDate(GetUlong(GetOffset(42)));
        }

        private void ParseFirstDayOfWeek()
        {
            SetFirstDayOfWeek(GetUlong(GetOffset(30)));
        }

        private void ParseNumberOfChangedExceptions()
        {
            numberOfChangedExceptions = GetUlong(GetOffset(38));
        }

        private void ParseNumberOfExceptions()
        {
            numberOfExceptions = GetUlong(GetOffset(34));
        }

        private void ParsePatternTermination()
        {
            // Only the exact byte code "23" sets NoEndDate; any other value leaves it false, so
            // WithinPattern then enforces PatternEndDate.
            SetPatternTermination(GetUCharString(GetOffset(22)));
        }

        private void ParseExceptions()
        {
            // With no deleted instances nothing is read, and changed instances are dropped too,
            // since records are kept only when their date is in the deleted list.
            if (numberOfExceptions == 0)
            {
                return;
            }

            int currentOffset = ParseExceptionInfoStructures();

            if (ShouldParseExtendedExceptionStructures)
            {
                ParseExtendedExceptionStructures(currentOffset);
            }
        }

        private int ParseExceptionInfoStructures()
        {
            var exceptionInfoRecords = new Dictionary<DateTime, ExceptionInfoRecord>();
            // offset counts hex characters after GetOffset(66), where the exception records start;
            // the first 4 characters (two bytes) are skipped before the first record. Every field
            // below advances it, so each record's size depends on its override flags.
            int offset = 4;

            for (int i = 1; i <= numberOfChangedExceptions; i++)
            {
                var exceptionInfo = new ExceptionInfoRecord();

                ConvertFromMinutesSince1601(GetUlong(GetOffset(38) + (8 * i)));

                // Each record begins with three four-byte minute counts: the new start, the new
                // end and the original start.
                DateTime startDateTime = ConvertFromMinutesSince1601(GetUlong(GetOffset(66) + offset));
                offset += 8;

                DateTime endDateTime = ConvertFromMinutesSince1601(GetUlong(GetOffset(66) + offset));
                offset += 8;

                DateTime originalStart = ConvertFromMinutesSince1601(GetUlong(GetOffset(66) + offset));
                // The original start is cut to midnight to form the dictionary key that the
                // deleted-instance dates are matched against below.
                var originalDate = new DateTime(originalStart.Year, originalStart.Month, originalStart.Day);

                string originalDurationMins = GetUCharString(GetOffset(66) + offset + 4);

                offset += 8;

                // The override bits are a two-byte value, which matches the 4-character advance.
                int exceptionFlags = GetUshort(GetOffset(66) + offset);
                offset += 4;

                var overrideFlags = (OverrideFlags)Enum.Parse(typeof(OverrideFlags), exceptionFlags.ToString());

                exceptionInfo.OverrideFlags = overrideFlags;

                //subject override
                if ((overrideFlags & OverrideFlags.Subject) == OverrideFlags.Subject)
                {
                    // A subject override is a two-byte value that is skipped, then a two-byte
                    // character count, then one byte per character.
                    GetUshort(GetOffset(66) + offset);
                    offset += 4;

                    int numCharsInSubject = GetUshort(GetOffset(66) + offset);
                    offset += 4;

                    var subjectBld = new StringBuilder();

                    for (int j = 0; j < numCharsInSubject; j++)
                    {
                        // Each character is one byte parsed from its two hex digits; "41" becomes
                        // 'A'.
                        string subjectChar = GetUCharString(GetOffset(66) + offset);
                        subjectBld.Append(Convert.ToChar(Convert.ToInt32(subjectChar, 16)));
                        offset += 2;
                    }

                    exceptionInfo.AlternateSubject = subjectBld.ToString();
                }

                //meeting type override
                if ((overrideFlags & OverrideFlags.MeetingType) == OverrideFlags.MeetingType)
                {
                    // Each of these overrides carries a four-byte value that is not kept, so only
                    // the offset moves; the tests must stay in this bit order to follow the record
                    // layout.
                    offset += 8;
                }

                if ((overrideFlags & OverrideFlags.ReminderDelta) == OverrideFlags.ReminderDelta)
                {
                    offset += 8;
                }
                if ((overrideFlags & OverrideFlags.Reminder) == OverrideFlags.Reminder)
                {
                    offset += 8;
                }

                //location override
                if ((overrideFlags & OverrideFlags.Location) == OverrideFlags.Location)
                {
                    // A location override has the same layout as the subject: a skipped two-byte
                    // value, a two-byte count and one byte per character, and reading it moves the
                    // offset past the field.
                    GetUshort(GetOffset(66) + offset);
                    offset += 4;

                    int numCharsInLocation = GetUshort(GetOffset(66) + offset);
                    offset += 4;

                    var locationBld = new StringBuilder();

                    for (int j = 0; j < numCharsInLocation; j++)
                    {
                        string locChar = GetUCharString(GetOffset(66) + offset);
                        locationBld.Append(Convert.ToChar(Convert.ToInt32(locChar, 16)));
                        offset += 2;
                    }
                }

                if ((overrideFlags & OverrideFlags.BusyStatus) == OverrideFlags.BusyStatus)
                {
                    offset += 8;
                }
                if ((overrideFlags & OverrideFlags.Attachment) == OverrideFlags.Attachment)
                {
                    offset += 8;
                }
                if ((overrideFlags & OverrideFlags.SubType) == OverrideFlags.SubType)
                {
                    offset += 8;
                }
                if ((overrideFlags & OverrideFlags.ApptColor) == OverrideFlags.ApptColor)
                {
                    offset += 8;
                }

                // Period keeps the new start and end of the changed instance.
                exceptionInfo.Period = new DateTimeRange(startDateTime, endDateTime);

                // Dictionary.Add throws ArgumentException if two changed records share an original
                // date.
                exceptionInfoRecords.Add(originalDate, exceptionInfo);
            }

            // The deleted-instance dates sit right after the byte-34 count; entry i is at
            // GetOffset(34) + 8 * i, with i starting at 1.
            for (int i = 1; i <= numberOfExceptions; i++)
            {
                DateTime deletedInstanceDate = ConvertFromMinutesSince1601(GetUlong(GetOffset(34) + (8 * i)));

                // The listed value is a date, and adding StartTime's time of day gives the
                // instance's original start; a listed midnight with a 09:00 StartTime yields 09:00
                // that day.
                DateTime originalStartTime = deletedInstanceDate.Add(StartTime.TimeOfDay);

                // The lookup uses exact DateTime equality with the midnight keys, so a listed
                // value with a time part matches no changed record and is reported as deleted.
                if (!exceptionInfoRecords.ContainsKey(deletedInstanceDate))
                {
                    _exceptions.Add(new ExceptionInfoRecord { Deleted = true, OriginalStartTime = originalStartTime });
                    continue;
                }

                ExceptionInfoRecord exceptionInfoRecord = exceptionInfoRecords[deletedInstanceDate];
                exceptionInfoRecord.OriginalStartTime = originalStartTime;
                _exceptions.Add(exceptionInfoRecord);
            }

            // The returned character offset is relative to GetOffset(66) and marks the end of the
            // last changed record, where the extended structures begin.
            return offset;
        }

        private void ParseExtendedExceptionStructures(int currentOffset)
        {
            int offset = currentOffset;

            // Only the 00003009 writer version is read further; any other value stops here.
            if (writerVersion2 != WriterVersion2.x00003009)
            {
                return;
            }

            // Skips a four-byte value before the per-exception blocks.
            offset += 8;

            foreach (ExceptionInfoRecord exceptionInfo in _exceptions.Where(x => !x.Deleted))
            {
                // Each non-deleted record, in _exceptions order, begins with a four-byte size
                // followed by that many bytes, which are skipped as size * 2 characters.
                int wideCharReplacementExists = GetUlong(GetOffset(66) + offset);
                offset += 8;

                offset += (wideCharReplacementExists*2);

                string changeHighLightInforFlags = string.Empty;

                var changeHighLightInformation = ChangeHighlightFlags.None;

                if (!string.IsNullOrEmpty(changeHighLightInforFlags))
                {
                    if (changeHighLightInforFlags[0] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.AppointmentStartWholeChanged;

                    if (changeHighLightInforFlags[1] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.AppointmentEndWholeChanged;

                    if (changeHighLightInforFlags[2] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.RecurrencePatternChanged;

                    if (changeHighLightInforFlags[3] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.LocationChanged;

                    if (changeHighLightInforFlags[4] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.SubjectChanged;

                    if (changeHighLightInforFlags[5] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.RequiredAttendeesChanged;

                    if (changeHighLightInforFlags[6] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.OptionalAttendeesChanged;

                    if (changeHighLightInforFlags[7] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.BodyChanged;

                    //changeHighLightInforFlags[8] not used

                    if (changeHighLightInforFlags[9] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.ResponseRequestedOrReplyRequestedChanged;

                    if (changeHighLightInforFlags[10] == '1')
                        changeHighLightInformation |= ChangeHighlightFlags.AppointmentNotAllowProposeChanged;
                }

                // Skips a further four-byte field after the highlight section.
                offset += 8;

                // Only records with a subject or location override carry this block: three
                // four-byte minute counts, a two-byte character count, two bytes per character,
                // then four more bytes.
                if (exceptionInfo.OverrideFlags.HasFlag(OverrideFlags.Subject) ||
                    exceptionInfo.OverrideFlags.HasFlag(OverrideFlags.Location))
                {
                    DateTime endDateTimeUtc = ConvertFromMinutesSince1601(GetUlong(GetOffset(66) + offset));
                    offset += 8;

                    int originalStart = GetUlong(GetOffset(66) + offset);
                    offset += 8;

                    DateTime originalStartDateTimeUtc = ConvertFromMinutesSince1601(originalStart);

                    int startDateTimeUtc = GetUlong(GetOffset(66) + offset);
                    offset += 8;

                    DateTime realStartDateTimeUtc = ConvertFromMinutesSince1601(startDateTimeUtc);


                    int numCharsInVariableSizeExceptionFields = GetUshort(GetOffset(66) + offset);

                    Console.WriteLine("Num chars: " + numCharsInVariableSizeExceptionFields);

                    offset += 4;
                    // Each character here takes two bytes, so 4 hex characters are skipped per
                    // character; a count of 5 skips 20 characters after the 4 for the count
                    // itself.
                    offset += (numCharsInVariableSizeExceptionFields*4);

                    offset += 8;
                }
            }
        }

        private void ParseNumberOfOccurrences()
        {
            SetNumberOfOccurrences(GetUlong(GetOffset(26)));
        }

        private void ParseRegenerating()
        {
            SetRegenerating(GetUlong(GetOffset(18)));
        }

        private void ParseRecurrenceType()
        {
            string typeCodeString = GetUCharString(GetOffset(4));
            int typeCode = GetUlong(GetOffset(6));

            SetRecurrenceType(typeCodeString, typeCode);
        }

        private void ParseInterval()
        {
            string typeCodeString = GetUCharString(GetOffset(4));
            int typeCode = GetUlong(GetOffset(6));

            if (typeCodeString == "0A" && typeCode == 0)
            {
                SetInterval((GetUlong(GetOffset(14))) / 1440);
            }
            else
            {
                SetInterval(GetUlong(GetOffset(14)));
            }
        }

        /// <summary>
        /// Adds the minute count to January 1 of a fixed non-leap year and takes the month; 44640
        /// minutes is 31 days, which lands on February 1, so MonthOfYear is 2.
        /// </summary>
        private void SetMonthOfYear(int minutesToMonthFromBeginningOfYear)
        {
            DateTime startOfYear = new DateTime(2007, 1, 1);

            startOfYear = startOfYear.AddMinutes(minutesToMonthFromBeginningOfYear);

            MonthOfYear = startOfYear.Month;
        }

        private void SetPatternTermination(string terminationCode)
        {
            if (terminationCode == "23")
            {
                NoEndDate = true;
            }
        }

        private void SetStartTime(int minutesSinceMidnight)
        {
            StartTime = new DateTime(1899, 12, 30).AddMinutes(minutesSinceMidnight);
        }

        private void SetEndTime(int minutesSinceMidnight)
        {
            EndTime = new DateTime(1899, 12, 30).AddMinutes(minutesSinceMidnight);
        }

        private void SetPatternStartDate(int minutesSince1601)
        {
            PatternStartDate = ConvertFromMinutesSince1601(minutesSince1601);
        }

        private void SetPatternEndDate(int minutesSince1601)
        {
            PatternEndDate = ConvertFromMinutesSince1601(minutesSince1601);
        }

        /// <summary>
        /// Every pattern and exception date is a minute count added to this method's base date.
        /// </summary>
        private static DateTime ConvertFromMinutesSince1601(int minutes)
        {
            return new DateTime(1601, 1, 1).AddMinutes(minutes);
        }

        private void SetFirstDayOfWeek(int value)
        {
            // Enum.Parse on the number gives a .NET DayOfWeek, where 0 is Sunday and 6 is
            // Saturday; a number outside that range still parses, to an undefined value.
            firstDayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), value.ToString());
        }

        private void SetWriterVersion2(string version)
        {
            writerVersion2 = (version == "00003009") ? WriterVersion2.x00003009 : WriterVersion2.x00003008;
        }

        /// <summary>
        /// Turns a byte offset from the fixed layout into a character index (two characters per
        /// byte), then adds the variable-length parts that come before it. A weekly pattern
        /// (typeSpecificOffset 8) with 2 deleted and 1 changed dates puts byte 58 at 116 + 8 + 16 +
        /// 8 = 148.
        /// </summary>
        private int GetOffset(int byteOffSetDescribedInDefinition)
        {
            int charOffset = byteOffSetDescribedInDefinition * 2;

            // Offsets up to 18 come before the type-specific fields and need no shift.
            if (byteOffSetDescribedInDefinition <= 18)
            {
                return charOffset;
            }

            charOffset += typeSpecificOffset;

            if (byteOffSetDescribedInDefinition <= 34)
            {
                return charOffset;
            }

            charOffset += 8 * numberOfExceptions;

            if (byteOffSetDescribedInDefinition <= 38)
            {
                return charOffset;
            }

            charOffset += 8 * numberOfChangedExceptions;

            return charOffset;
        }

        private void SetNumberOfOccurrences(int numOccurences)
        {
            Occurrences = numOccurences;
        }

        private void SetRegenerating(int regeneratingValue)
        {
            Regenerate = regeneratingValue == 1;
        }

        private void SetInterval(int value)
        {
            Interval = value;
        }

        /// <summary>
        /// Returns one byte as its two hex digits, unconverted, for comparison with codes such as
        /// "0A".
        /// </summary>
        private string GetUCharString(int index)
        {
            return Substring(index, 2);
        }

        private string GetReversedUshortString(int index)
        {
            return Substring(index, 4);
        }

        private string GetReversedUlongString(int index)
        {
            return Substring(index, 8);
        }

        private string Substring(int index, int length)
        {
            string result = _recurrenceState.Substring(index, length);

            Console.WriteLine(index + ": " + result);

            return result;
        }

        /// <summary>
        /// Reads a four-byte little-endian integer: the 8 hex characters are reordered by byte and
        /// then parsed, so "78563412" yields 0x12345678.
        /// </summary>
        private int GetUlong(int index)
        {
            return ConvertFromReversedUlongString(GetReversedUlongString(index));
        }

        /// <summary>
        /// The same for two bytes: "3412" yields 0x1234.
        /// </summary>
        private int GetUshort(int index)
        {
            return CovertFromReversedUshortString(GetReversedUshortString(index));
        }

        /// <summary>
        /// Sets both RecurrenceType and typeSpecificOffset from the byte at 4 and the value at 6. A
        /// code not handled here, or "0A" with a value other than 0 or 1, leaves both unchanged.
        /// </summary>
        private void SetRecurrenceType(string typeCodeCharString, int typeCode)
        {
            switch (typeCodeCharString)
            {
                case "0A":
                    // minute (intervals less than 24 hours)

                    if (typeCode == 0) // 0 = day occurrence, 1 = week day occurrence
                    {
                        RecurrenceType = RecurrenceType.RecursDaily;
                        typeSpecificOffset = 0;
                    }

                    if (typeCode == 1)
                    {
                        RecurrenceType = RecurrenceType.RecursWeekly;
                        typeSpecificOffset = 8;
                    }

                    break;
                case "0B":
                    // minute (intervals greater than or equal to 24 hours)

                    RecurrenceType = RecurrenceType.RecursWeekly;

                    // For "0B" the type is always weekly; only the offset depends on the value,
                    // and 0 means no type-specific field is assumed.
                    if (typeCode == 0)
                    {
                        typeSpecificOffset = 0;
                        break;
                    }

                    typeSpecificOffset = 8;

                    break;
                case "0C":

                    // Nth patterns carry two type-specific fields (mask and instance), hence 16
                    // characters; the plain monthly form carries one (the day), hence 8.
                    if (typeCode == 3) //3 = nth occurrence
                    {
                        RecurrenceType = RecurrenceType.RecursMonthNth;
                        typeSpecificOffset = 16;
                        break;
                    }

                    RecurrenceType = RecurrenceType.RecursMonthly; // 2 = on the nth day of the month, 5 = last day of the month.
                    typeSpecificOffset = 8;

                    break;
                case "0D":

                    if (typeCode == 3) // 3 = nth occurrence
                    {
                        RecurrenceType = RecurrenceType.RecursYearNth;
                        typeSpecificOffset = 16;
                        break;
                    }

                    RecurrenceType = RecurrenceType.RecursYearly; // 2 = on the nth day of the month, 5 = last day of the month.
                    typeSpecificOffset = 8;

                    break;
            }
        }

        /// <summary>
        /// Reverses the byte order of an even-length hex string while keeping each byte's two
        /// digits in place; an odd length would index before 0 and throw.
        /// </summary>
        private static string ConvertReversedString(string str)
        {
            var bld = new StringBuilder();

            char[] strArray = str.ToCharArray();

            for (int i = str.Length - 1; i >= 0; i -= 2)
            {
                bld.Append(strArray[i - 1]);
                bld.Append(strArray[i]);
            }

            return bld.ToString();
        }

        /// <summary>
        /// Fixed at exactly 8 characters; Convert.ToInt32 with base 16 returns values above
        /// 7FFFFFFF as negative numbers.
        /// </summary>
        private static int ConvertFromReversedUlongString(string ulongStr)
        {
            var bld = new StringBuilder();
            char[] ulongStrArray = ulongStr.ToCharArray();

            for (int i = 7; i >= 0; i -= 2)
            {
                bld.Append(ulongStrArray[i - 1]);
                bld.Append(ulongStrArray[i]);
            }

            return Convert.ToInt32(bld.ToString(), 16);
        }

        private static int CovertFromReversedUshortString(string ushortStr)
        {
            var bld = new StringBuilder();
            char[] ushortStrArray = ushortStr.ToCharArray();

            for (int i = 3; i >= 0; i -= 2)
            {
                bld.Append(ushortStrArray[i - 1]);
                bld.Append(ushortStrArray[i]);
            }

            return Convert.ToInt32(bld.ToString(), 16);
        }

        /// <summary>
        /// A new strategy object is made on each call, so it always reads the parser's current
        /// properties.
        /// </summary>
        private AbstractRecurrenceType GetRecurrenceType()
        {
            switch (RecurrenceType)
            {
                case RecurrenceType.RecursDaily:
                    return new DailyRecurrenceType(this);
                case RecurrenceType.RecursMonthly:
                    return new MonthlyRecurrenceType(this);
                case RecurrenceType.RecursMonthNth:
                    return new MonthNthRecurrenceType(this);
                case RecurrenceType.RecursWeekly:
                    return new WeeklyRecurrenceType(this);
                case RecurrenceType.RecursYearly:
                    return new YearlyRecurrenceType(this);
                case RecurrenceType.RecursYearNth:
                    return new YearNthRecurrenceType(this);

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the strategy for RecurrenceType and delegates to it; an unsupported
        /// RecurrenceType throws InvalidOperationException from GetRecurrenceType.
        /// </summary>
        public bool IsOccurrence(DateTime dateTime)
        {
            AbstractRecurrenceType recurrenceType = GetRecurrenceType();

            return recurrenceType.IsOccurrence(dateTime);
        }

        /// <summary>
        /// Base for the per-type rules: it holds the parser and supplies shared date arithmetic,
        /// while subclasses implement FitsPattern, which IsOccurrence calls only after
        /// WithinPattern passes.
        /// </summary>
        private abstract class AbstractRecurrenceType
        {
            private readonly RecurrencePatternParser _pattern;

            protected RecurrencePatternParser Pattern
            {
                get { return _pattern; }
            }

            /// <summary>
            /// PatternStartDate, a midnight date, combined with StartTime's time of day gives the
            /// first instance's start.
            /// </summary>
            protected DateTime PatternStartDateAndTime
            {
                get
                {
                    DateTime startDate = _pattern.PatternStartDate;
                    return startDate.Add(_pattern.StartTime.TimeOfDay);
                }
            }

            protected AbstractRecurrenceType(RecurrencePatternParser pattern)
            {
                _pattern = pattern;
            }

            /// <summary>
            /// A candidate must not come before the first instance, must have exactly the pattern's
            /// time of day, and, unless NoEndDate is set, must not be after PatternEndDate at that
            /// time. With a 09:00 StartTime, a 09:30 candidate on a valid day fails the time check.
            /// </summary>
            protected bool WithinPattern(DateTime StartDate)
            {
                DateTime firstEnumerationDayAndTime = Pattern.PatternStartDate.Add(Pattern.StartTime.TimeOfDay);

                if (StartDate < firstEnumerationDayAndTime)
                {
                    return false;
                }

                if (StartDate.TimeOfDay != firstEnumerationDayAndTime.TimeOfDay)
                {
                    return false;
                }

                if (!Pattern.NoEndDate)
                {
                    DateTime lastEnumerationDayAndTime = Pattern.PatternEndDate.Add(Pattern.StartTime.TimeOfDay);

                    if (StartDate > lastEnumerationDayAndTime)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Maps the .NET DayOfWeek to the matching DaysOfWeek bit and tests that bit in
            /// DayOfWeekMask.
            /// </summary>
            protected bool IsDayOfWeekDefined(DayOfWeek dayOfWeek)
            {
                switch (dayOfWeek)
                {
                    case DayOfWeek.Monday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Monday) == DaysOfWeek.Monday;
                    case DayOfWeek.Tuesday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Tuesday) == DaysOfWeek.Tuesday;
                    case DayOfWeek.Wednesday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Wednesday) == DaysOfWeek.Wednesday;
                    case DayOfWeek.Thursday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Thursday) == DaysOfWeek.Thursday;
                    case DayOfWeek.Friday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Friday) == DaysOfWeek.Friday;
                    case DayOfWeek.Saturday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Saturday) == DaysOfWeek.Saturday;
                    case DayOfWeek.Sunday:
                        return (Pattern.DayOfWeekMask & DaysOfWeek.Sunday) == DaysOfWeek.Sunday;

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Counts calendar months between two dates in either order, ignoring days; for
            /// example, November 2010 to February 2012 gives 2 + 1 + 12 = 15.
            /// </summary>
            protected static int CalculateMonthlyDistance(DateTime date1, DateTime date2)
            {
                DateTime earlierDate = date2;
                DateTime laterDate = date1;

                if (date1 < date2)
                {
                    earlierDate = date1;
                    laterDate = date2;
                }

                // Within one year the month difference is enough; March to July gives 4.
                if (date1.Year == date2.Year)
                {
                    return laterDate.Month - earlierDate.Month;
                }

                int monthsLeftInYear = 12 - earlierDate.Month;
                int monthsInInbetweenYears = (laterDate.Year - earlierDate.Year - 1) * 12;
                int monthsSoFar = laterDate.Month;

                return monthsSoFar + monthsLeftInYear + monthsInInbetweenYears;
            }

            /// <summary>
            /// Returns the 1-based ordinal of the date among the days the mask selects, or 5 when
            /// it is the last one and Instance asks for the last; -1 means it cannot match. The
            /// every-day, weekday and weekend masks each have their own counting.
            /// </summary>
            protected int CalculateInstanceFromDate(DateTime date)
            {
                if (Pattern.DayOfWeekMask == (DaysOfWeek.Sunday | DaysOfWeek.Monday | DaysOfWeek.Tuesday |
                                               DaysOfWeek.Wednesday | DaysOfWeek.Thursday | DaysOfWeek.Friday |
                                               DaysOfWeek.Saturday))
                {
                    return GetInstanceForAnyDay(date);
                }

                if (Pattern.DayOfWeekMask == (DaysOfWeek.Monday | DaysOfWeek.Tuesday | DaysOfWeek.Wednesday |
                                               DaysOfWeek.Thursday | DaysOfWeek.Friday))
                {
                    return GetInstanceForWeekDay(date);
                }

                if (Pattern.DayOfWeekMask == (DaysOfWeek.Sunday | DaysOfWeek.Saturday))
                {
                    return GetInstanceForWeekendDay(date);
                }

                // For other masks, the date is the last of its weekday in the month when the date
                // seven days later is already in the next month.
                if (Pattern.Instance == 5)
                {//last occurrence

                    if (date.AddDays(7).Month != date.Month)
                    {
                        return 5;
                    }
                }

                // Otherwise the ordinal is the date's week of the month counted from the 1st: the
                // 15th gives 14 / 7 + 1 = 3. Days 29 to 31 are always last, so a date that is not
                // last gives at most 4.
                return ((date.Day - 1) / 7) + 1;
            }

            private int GetInstanceForWeekendDay(DateTime date)
            {
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    return -1;
                }

                if (Pattern.Instance == 5)
                {//last occurrence

                    // A Saturday followed by a Sunday in the same month is not the last weekend
                    // day.
                    if (date.DayOfWeek == DayOfWeek.Saturday)
                    {
                        if (date.AddDays(1).Month == date.Month)
                        {
                            return -1;
                        }
                    }

                    // A Sunday is the last one only when no Saturday follows it in the month.
                    if (date.AddDays(6).Month != date.Month)
                    {
                        return 5;
                    }
                }

                // Only the first four weekend days can be matched by ordinal; higher indexes
                // return -1.
                int weekendDayOccurrenceIndex = GetWeekendDayOccurrenceIndex(date);

                return weekendDayOccurrenceIndex <= 4 ? weekendDayOccurrenceIndex : -1;
            }

            private int GetInstanceForWeekDay(DateTime date)
            {
                // Weekend days never match the weekday mask.
                if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                {
                    return -1;
                }

                if (Pattern.Instance == 5)
                {//last occurrence

                    // The next weekday is 3 days after a Friday and 1 day after any other weekday;
                    // if it falls in the next month, this is the last weekday.
                    int daysAfter = 1;

                    if (date.DayOfWeek == DayOfWeek.Friday)
                    {
                        daysAfter = 3;
                    }

                    if (date.AddDays(daysAfter).Month != date.Month)
                    {
                        return 5;
                    }

                    return -1;
                }

                // Each full 7 days in front of the date hold two weekend days; the leftover days 1
                // to daysPast come first. Day daysPast has the date's weekday, so when daysPast
                // exceeds its Monday-based number, the span reaches back past that week's Monday,
                // over up to 2 weekend days. In a month starting on a Wednesday, the 6th (a
                // Monday) gives 0 + min(2, 6 - 1) = 2.
                int weekendDaysBeforeDate = (date.Day / 7) * 2;

                int daysPast = date.Day % 7;
                if (daysPast > 0)
                {
                    DateTime weekRemainderDate = new DateTime(date.Year, date.Month, daysPast);
                    int daysDiff = -(GetWeekDayNumber(weekRemainderDate.DayOfWeek) - weekRemainderDate.Day);
                    if (daysDiff > 0)
                    {
                        daysDiff = Math.Min(2, daysDiff);
                        weekendDaysBeforeDate += daysDiff;
                    }
                }

                // Subtracting the weekend days from the day number gives the weekday ordinal, 6 -
                // 2 = 4 in that example; only ordinals 1 to 4 are returned.
                int weekdayIndex = date.Day - weekendDaysBeforeDate;

                return weekdayIndex <= 4 ? weekdayIndex : -1;
            }

            private int GetInstanceForAnyDay(DateTime date)
            {
                // For an every-day mask the last occurrence is the month's last day, and the nth
                // occurrence is simply day n.
                if (Pattern.Instance == 5)
                {//last occurrence

                    if (date.AddDays(1).Month != date.Month)
                    {
                        return 5;
                    }

                    return -1;
                }

                return date.Day <= 4 ? date.Day : -1;
            }

            private static int GetWeekendDayOccurrenceIndex(DateTime date)
            {
                // Its one shown caller, GetInstanceForWeekendDay, returns early for weekdays
                // before calling.
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                {
                    throw new ArgumentException("This method cannot only be called with dates that are Saturdays or Sundays.");
                }

                int offSet = 0;

                // In each 7 days counted from the 1st the Saturday comes first, unless the month
                // starts on a Sunday.
                if ((date.DayOfWeek == DayOfWeek.Saturday) != (new DateTime(date.Year, date.Month, 1).DayOfWeek == DayOfWeek.Sunday))
                {
                    offSet++;
                }
                else
                {
                    offSet += 2;
                }

                // Two weekend days fall in each full 7 days before the date's own; a Sunday the
                // 7th of a month starting on a Monday gives 0 + 2 = 2.
                return ((date.Day - 1) / 7) * 2 + offSet;
            }

            /// <summary>
            /// Both dates are moved back to the start of their week, as set by FirstDayOfWeek, so
            /// the result counts calendar weeks crossed, not 7-day spans.
            /// </summary>
            protected int CalculateWeeklyDistance(DateTime date1, DateTime date2)
            {
                DateTime firstWeekStartDate = GetWeekStartDate(date1);
                DateTime secondWeekStartDate = GetWeekStartDate(date2);

                // Both week starts keep their inputs' time of day, which WithinPattern has already
                // made equal, so the day difference is an exact multiple of 7.
                return Math.Abs(firstWeekStartDate.Subtract(secondWeekStartDate).Days / 7);
            }

            private DateTime GetWeekStartDate(DateTime dateTime)
            {
                // Days back to the week's first day, 0 to 6, also when the week starts on a Sunday.
                int daysDifferenceFromActualFirstDayOfWeek = (GetWeekDayNumber(dateTime.DayOfWeek) - GetWeekDayNumber(Pattern.FirstDayOfWeek) + 7) % 7;
                return dateTime.AddDays(-daysDifferenceFromActualFirstDayOfWeek);
            }

            /// <summary>
            /// Monday-based numbering: Monday is 1 through Saturday 6, and Sunday is 7 instead of
            /// .NET's 0.
            /// </summary>
            protected static int GetWeekDayNumber(DayOfWeek dayOfWeek)
            {
                if (dayOfWeek == DayOfWeek.Sunday)
                {
                    return 7;
                }

                return (int)dayOfWeek;
            }

            protected abstract bool FitsPattern(DateTime dateTime);

            /// <summary>
            /// The shared range and time-of-day checks run before the type-specific rule.
            /// </summary>
            public bool IsOccurrence(DateTime dateTime)
            {
                if (!WithinPattern(dateTime))
                    return false;

                return FitsPattern(dateTime);
            }
        }

        //if RecurFrequency (1 TO 4): RecursAbsoluteEveryNDays, RecursAbsoluteEveryNWeeks, RecursAbsoluteEveryNMonths, RecursAbsoluteYearly, RecursNthEveryNMonths, RecursNthYearly
        private class DailyRecurrenceType : AbstractRecurrenceType
        {
            public DailyRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// The day difference is negative for later candidates, but the C# remainder keeps the
            /// sign, so the zero test still works: with Interval 3, a candidate 6 days after the
            /// start gives -6 % 3 = 0. An Interval of 0 throws DivideByZeroException; ParseInterval
            /// yields 0 for a daily value below 1440 minutes.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                // Pattern.Interval is the interval in days.

                if (PatternStartDateAndTime.Subtract(dateTime).Days % Pattern.Interval != 0)
                {
                    return false;
                }

                return true;
            }
        }

        //if RecurFrequency = 4 (Monthly), monthNthFlag = 4 (Absolute + Monthly), Monthly Every N Months
        private class MonthlyRecurrenceType : AbstractRecurrenceType
        {
            public MonthlyRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// Months are counted from the pattern's first instance regardless of day; the day
            /// rules below then let a shorter month use its last day.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                // Pattern.Interval is the interval in months.

                if (CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                // A day of 31 matches the last day of any month, such as the 30th of a 30-day
                // month.
                if (Pattern.DayOfMonth == 31)
                {
                    if (dateTime.AddDays(1).Month != dateTime.Month)
                    {
                        return true;
                    }
                }

                // A day of 29 or 30 falls back to February's last day, the 28th or 29th.
                if ((Pattern.DayOfMonth == 29 || Pattern.DayOfMonth == 30) && dateTime.Month == 2)
                {
                    if (dateTime.AddDays(1).Month != dateTime.Month)
                    {
                        return true;
                    }
                }

                if (dateTime.Day == Pattern.DayOfMonth)
                {
                    return true;
                }

                return false;
            }
        }

        //if RecurFrequency = 4 (Monthly), monthNthFlag = X (Nth + Monthly), Nth weekday Every N Months
        private class MonthNthRecurrenceType : AbstractRecurrenceType
        {
            public MonthNthRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// The weekday must be in the mask, the month distance must be a multiple of Interval,
            /// and the ordinal from CalculateInstanceFromDate must equal Instance.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek))
                {
                    return false;
                }

                if (CalculateMonthlyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                return CalculateInstanceFromDate(dateTime) == Pattern.Instance;
            }
        }

        //if RecurFrequency (1 TO 4): RecursAbsoluteEveryNDays, RecursAbsoluteEveryNWeeks, RecursAbsoluteEveryNMonths, RecursAbsoluteYearly, RecursNthEveryNMonths, RecursNthYearly
        private class WeeklyRecurrenceType : AbstractRecurrenceType
        {
            public WeeklyRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// Weekly intervals count calendar weeks starting on FirstDayOfWeek, so two masked days
            /// in the same week both match.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                if (!(IsDayOfWeekDefined(dateTime.DayOfWeek)))
                {
                    return false;
                }

                //Pattern.Interval is the interval in weeks

                if (CalculateWeeklyDistance(PatternStartDateAndTime, dateTime) % Pattern.Interval != 0)
                {
                    return false;
                }

                return true;
            }
        }

        //if RecurFrequency = 5 (Yearly), monthNthFlag = 4 (Absolute + Monthly), Yearly
        private class YearlyRecurrenceType : AbstractRecurrenceType
        {
            public YearlyRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// Matches only the exact month and day; Interval is not used, so each year within the
            /// pattern's range qualifies, and a day of 29 in February matches only in leap years.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                if (dateTime.Month != Pattern.MonthOfYear)
                {
                    return false;
                }

                return dateTime.Day == Pattern.DayOfMonth;
            }
        }

        //if RecurFrequency = 5 (Yearly), monthNthFlag = X (Nth + Monthly), Nth weekday every Year
        private class YearNthRecurrenceType : AbstractRecurrenceType
        {
            public YearNthRecurrenceType(RecurrencePatternParser pattern)
                : base(pattern)
            {
            }

            /// <summary>
            /// Like the nth monthly rule, except the month must equal MonthOfYear instead of being
            /// an interval distance from the start.
            /// </summary>
            protected override bool FitsPattern(DateTime dateTime)
            {
                if (!IsDayOfWeekDefined(dateTime.DayOfWeek))
                {
                    return false;
                }

                if (dateTime.Month != Pattern.MonthOfYear)
                {
                    return false;
                }

                return CalculateInstanceFromDate(dateTime) == Pattern.Instance;
            }
        }
    }
}
