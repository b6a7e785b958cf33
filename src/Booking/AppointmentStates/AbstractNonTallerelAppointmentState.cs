/*
 * Base for appointment states with no server meeting behind them. Rescheduling and saving keep the
 * same kind of state and only update the snapshot, and closing asks the context for no action. A
 * participant change that brings in any Exchange resource moves the appointment to the synthesized
 * Tallerel state, carrying its recurrence info along.
 */
using System;
using System.Linq;

namespace QuabeLio.Booking.AppointmentStates
{
    internal abstract class AbstractNonTallerelAppointmentState : AppointmentState
    {
        protected AbstractNonTallerelAppointmentState(AppointmentStateSnapshot snapshot) : base(snapshot)
        {
        }

        protected sealed override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            return TransitionTo(Clone(Snapshot.WithPeriod(newAppointmentPeriod)));
        }

        public override AppointmentStateTransition OnParticipantsChanged(System.Collections.Generic.IEnumerable<Descriptors.ParticipantDescriptor> participants, IAppointmentStateContext context)
        {
            // The participants are copied into a list once, so the same sequence feeds both the
            // snapshot check and the base call.
            var participantList = participants.ToList();
            var snapshot = Snapshot.WithParticipants(participantList);
            if (snapshot.GetExchangeResourceParticipants().Any())
            {
                return TransitionTo(new SynthesizedTallerelAppointmentState(snapshot, context,RecurrenceInfo));
            }

            return base.OnParticipantsChanged(participantList, context);
        }

        protected sealed override AppointmentStateTransition Saved(Tallerel.Interchange.MeetingDescription updatedDescription)
        {
            return TransitionTo(Clone(Snapshot.AsSaved()));
        }

        protected sealed override StateTransitionAction GetCloseAction()
        {
            return StateTransitionAction.None;
        }
    }
}
