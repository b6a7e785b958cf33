/*
 * Wraps the native exceptions collection of a recurrence pattern as a single-pass sequence of
 * OutlookOccurrenceException objects. The native enumerator is obtained once, at construction, and
 * every yielded wrapper receives the same appointment, master and creator that were passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace QuabeLio
{
    public class RecurrenceExceptions : OutlookItem, IEnumerable<OutlookOccurrenceException>
    {
        private readonly OutlookAppointmentItem appointment;
        private readonly OutlookAppointmentItem masterAppointment;
        private readonly IEnumerator source;
        private readonly Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> creator;
        private bool enumerated;


        // Constructors
        public RecurrenceExceptions(OutlookAppointmentItem appointment, object exceptionsObject, OutlookAppointmentItem masterAppointment, Func<Object, DateTime, OutlookAppointmentItem, OutlookAppointmentItem> appointmentCreator) : base(exceptionsObject)
        {
            this.appointment = appointment;
            this.masterAppointment = masterAppointment;
            this.creator = appointmentCreator;

            // GetEnumerator is invoked late-bound by name because the native collection is held
            // only as object; the result is cast to IEnumerator.
            this.source = (IEnumerator)exceptionsObject.GetType().InvokeMember("GetEnumerator",
                                                                     BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                                                     null,
                                                                     exceptionsObject,
                                                                     null);
        }

        public IEnumerator<OutlookOccurrenceException> GetEnumerator()
        {
           // Because this is an iterator, the check and the flag run at the first MoveNext, not at
           // the GetEnumerator call; every pass would share the one native enumerator taken in the
           // constructor.
           if (enumerated) throw new InvalidOperationException("Only one enumeration can be performed");

           enumerated = true;

            while (source.MoveNext())
            {
                object item = source.Current;

                // Each wrapper is disposed as soon as the loop moves to the next item or stops, so
                // callers must not keep it beyond its own iteration.
                using (OutlookOccurrenceException occurrence = new OutlookOccurrenceException(appointment, item, masterAppointment, creator))
                {
                    yield return occurrence;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
