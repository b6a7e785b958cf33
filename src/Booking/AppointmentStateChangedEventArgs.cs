/*
 * Event data holding an appointment's state before and after a change; the constructor sets both
 * values, and other classes can only read them.
 */
using System;

namespace QuabeLio.Booking
{
    class AppointmentStateChangedEventArgs : EventArgs
    {
        public AppointmentState OldState { get; private set; }
        public AppointmentState NewState { get; private set; }

        public AppointmentStateChangedEventArgs(AppointmentState oldState, AppointmentState newState)
        {
            this.OldState = oldState;
            this.NewState = newState;
        }
    }
}
