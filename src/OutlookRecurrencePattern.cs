/*
 * Wraps a native recurrence pattern object and reads each value by property name through the base
 * class on every access, so nothing is cached. Date and time values are paired with the owning
 * appointment's time zones: start-side values use StartTimeZone and end-side values use
 * EndTimeZone. The appointment, master appointment and occurrence-creating function are handed on
 * unchanged to RecurrenceExceptions and used by GetOccurrence, so occurrences reached either way
 * are built by the same function.
 */
using System;
using Tallerel.Interchange;
using QuabeLio.Descriptors;


namespace QuabeLio
{
    public class OutlookRecurrencePattern : OutlookItem
    {
        // Fields
        private readonly OutlookAppointmentItem appointment;
        private readonly OutlookAppointmentItem masterAppointment;
        private readonly Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> occurrenceCreator;


        // Constructors
        public OutlookRecurrencePattern(Object pattern, OutlookAppointmentItem appointment, OutlookAppointmentItem masterAppointment, Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> occurrenceCreator) : base(pattern)
        {
            // The appointment and creator are required because the time zones, Parent and every
            // occurrence lookup read them; masterAppointment is not checked here and is only
            // passed along.
            if(appointment == null)
                throw new ArgumentNullException("appointment");

            if(occurrenceCreator == null)
                throw new ArgumentNullException("occurrenceCreator");

            this.appointment = appointment;
            this.masterAppointment = masterAppointment;
            this.occurrenceCreator = occurrenceCreator;
        }


        // Properties
        public int DayOfMonth
        {
            get
            {
                return GetProperty<int>("DayOfMonth");
            }
        }

        public DaysOfWeek DayOfWeekMask
        {
            get
            {
                return GetProperty<DaysOfWeek>("DayOfWeekMask");
            }
        }

        public int Duration
        {
            get
            {
                return GetProperty<int>("Duration");
            }
        }

        public DateTimeWithZone EndTime
        {
            get
            {
                return new DateTimeWithZone(GetProperty<DateTime>("EndTime"), appointment.EndTimeZone);
            }
        }

        /// <summary>
        /// Builds a new RecurrenceExceptions on every read; each one allows only a single
        /// enumeration, so read this property again for another pass.
        /// </summary>
        public RecurrenceExceptions Exceptions
        {
            get
            {
                object enumerable = GetProperty<object>("Exceptions");

                return new RecurrenceExceptions(appointment, enumerable, masterAppointment, occurrenceCreator);
            }
        }

        public int Instance
        {
            get
            {
                return GetProperty<int>("Instance");
            }
        }

        public int Interval
        {
            get
            {
                return GetProperty<int>("Interval");
            }
        }

        public int MonthOfYear
        {
            get
            {
                return GetProperty<int>("MonthOfYear");
            }
        }

        public bool NoEndDate
        {
            get
            {
                return GetProperty<bool>("NoEndDate");
            }
        }

        public int Occurrences
        {
            get
            {
                return GetProperty<int>("Occurrences");
            }
        }

        public Object Parent
        {
            get
            {
                // A master appointment is itself the owner of the pattern; for any other state the
                // appointment's own Parent value is returned.
                if(appointment.RecurrenceState == RecurrenceState.ApptMaster)
                    return appointment;

                return appointment.Parent;
            }
        }

        public DateTimeWithZone PatternEndDate
        {
            get
            {
                return new DateTimeWithZone(GetProperty<DateTime>("PatternEndDate"), appointment.EndTimeZone);
            }
        }

        public DateTimeWithZone PatternStartDate
        {
            get
            {
                return new DateTimeWithZone(GetProperty<DateTime>("PatternStartDate"), appointment.StartTimeZone);
            }
        }

        public RecurrenceType RecurrenceType
        {
            get
            {
                return GetProperty<RecurrenceType>("RecurrenceType");
            }
        }

        public bool Regenerate
        {
            get
            {
                return GetProperty<bool>("Regenerate");
            }
        }

        public DateTimeWithZone StartTime
        {
            get
            {
                return new DateTimeWithZone(GetProperty<DateTime>("StartTime"), appointment.StartTimeZone);
            }
        }

        /// <summary>
        /// Works in two steps: the native GetOccurrence call finds the raw item for StartDate, then
        /// the creator wraps it, receiving the same StartDate and the master appointment.
        /// </summary>
        public OutlookAppointmentItem GetOccurrence(DateTime StartDate)
        {
            return occurrenceCreator(GetNativeOccurrence(StartDate), StartDate, masterAppointment);
        }

        /// <summary>
        /// Invokes the native method by name with the date as its single argument; the object
        /// returned is raw and not wrapped.
        /// </summary>
        internal Object GetNativeOccurrence(DateTime startDate)
        {
            return InvokeMethod("GetOccurrence", new Object[] { startDate });
        }
    }
}
