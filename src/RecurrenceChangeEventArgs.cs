/*
 * Event data saying what happened to a recurrence pattern and whether the resulting pattern has no
 * end date.
 */
using System;

namespace QuabeLio
{

    public class RecurrenceChangeEventArgs : EventArgs
    {
        public RecurrenceChangeState ChangeState { get; private set; }
        public bool RecurrenceHasNoEndDate { get; private set; }

        public RecurrenceChangeEventArgs(RecurrenceChangeState changeState, bool recurrenceHasNoEndDate)
        {
            ChangeState = changeState;
            RecurrenceHasNoEndDate = recurrenceHasNoEndDate;
        }
    }
}
