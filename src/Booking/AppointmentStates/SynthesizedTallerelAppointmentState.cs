/*
 * State for an appointment that invites Exchange resources but has no server meeting yet. It
 * builds a local meeting description with one booking per invited resource found in the context's
 * resource list, and it reports that it needs no synchronization. Rescheduling, saving and
 * recurrence changes rebuild the state so the bookings follow the snapshot. A participant change
 * that removes every Exchange resource hands the appointment back to a non-Tallerel state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel.Interchange;
using QuabeLio.Descriptors;
using QuabeLio.Localization;

namespace QuabeLio.Booking.AppointmentStates
{
    internal class SynthesizedTallerelAppointmentState : AbstractTallerelAppointmentState
    {
        /// <summary>
        /// Kept so that rebuilt states and both resource lookups use the same context.
        /// </summary>
        private readonly IAppointmentStateContext _context;

        public override bool NeedsSynchronization
        {
            get { return false; }
        }


        public SynthesizedTallerelAppointmentState(AppointmentStateSnapshot snapshot, IAppointmentStateContext context)
            : base(new MeetingDescription(), snapshot)
        {
            // Must be set before SynthesizeBookings runs, since that method reads the context's
            // resources.
            _context = context;
            IsSynthesizedTallerelMeeting = true;

            TallerelMeeting.BookingInfo = SynthesizeBookings().ToList();
        }

        /// <summary>
        /// Chains to the other constructor, so the bookings are built before the recurrence info is
        /// set.
        /// </summary>
        public SynthesizedTallerelAppointmentState(AppointmentStateSnapshot snapshot, IAppointmentStateContext context, RecurrenceInfo recurrenceInfo): this(snapshot,context)

        {
            RecurrenceInfo = recurrenceInfo;
        }

        public override string GetDisabledReason()
        {
            var availableResources = _context.GetResources();

            var unavailableResources = new List<string>();
            foreach (var participant in Snapshot.GetExchangeResourceParticipants())
            {
                // A resource matches by SMTP address or by distinguished name, ignoring case;
                // SingleOrDefault throws if more than one resource matches.
                var resource = availableResources.SingleOrDefault(x => x.IsExchangeResource && (x.ExchangeEmailAddress.Equals(participant.SmtpAddress, StringComparison.OrdinalIgnoreCase) || x.ExchangeDistinguishedName.Equals(participant.ExchangeAddress, StringComparison.OrdinalIgnoreCase)));
                // Participants with no matching resource add no message.
                if (resource != null && !resource.Available)
                {
                    unavailableResources.Add(Localizer.Localize(Messages.InvitedResourceIsUnavailableAtTimeSlot,resource.Name));
                }
            }
            // For example, two unavailable rooms give two localized lines joined by a newline; any
            // resource message takes precedence over the recurrence message below.
            var disabledReason = String.Join(Environment.NewLine, unavailableResources.ToArray());
            if (!string.IsNullOrEmpty(disabledReason))
                return disabledReason;

            if (IsRecurring)
            {
                return Localizer.Localize(Messages.SaveAppointmentToCreateRecurrence);
            }

            return string.Empty;
        }

        protected override AppointmentStateTransition Rescheduled(DateTimeRangeWithZone newAppointmentPeriod)
        {
            // Rebuilt so the bookings carry the new period; the recurrence info is kept.
            return TransitionTo(new SynthesizedTallerelAppointmentState(Snapshot.WithPeriod(newAppointmentPeriod), _context, RecurrenceInfo));
        }

        protected override AppointmentStateTransition RecurrenceChanged(RecurrenceInfo info)
        {
            // A non-recurring choice uses the two-argument constructor, so no recurrence info is
            // set.
            AppointmentState nextState = info.IsRecurring
                                             ? new SynthesizedTallerelAppointmentState(Snapshot,_context,info)
                                             : new SynthesizedTallerelAppointmentState(Snapshot, _context);
            return TransitionTo(nextState);
        }

        protected override AppointmentStateTransition Saved(MeetingDescription updatedDescription)
        {
            // The returned description is ignored; the bookings are rebuilt from the saved
            // snapshot.
            return TransitionTo(new SynthesizedTallerelAppointmentState(Snapshot.AsSaved(), _context, RecurrenceInfo));
        }

        public override AppointmentStateTransition OnParticipantsChanged(IEnumerable<ParticipantDescriptor> participants, IAppointmentStateContext context)
        {
            var snapshot = Snapshot.WithParticipants(participants);
            if (snapshot.GetExchangeResourceParticipants().Any())
            {
                // Uses the context passed in here, not the stored one.
                return TransitionTo(new SynthesizedTallerelAppointmentState(snapshot, context, RecurrenceInfo));
            }

            // Built from the new snapshot, so the participant change is carried into the new state.
            var state = IsRecurring
                ? (AppointmentState)new RecurringNonTallerelAppointmentState(snapshot,RecurrenceInfo)
                : new NonRecurringNonTallerelAppointmentState(snapshot);
            return TransitionTo(state);
        }

        /// <summary>
        /// Builds one booking per matched participant, each with quantity one and the period's
        /// ToTimeString value. Unmatched participants are dropped, so the list can be empty.
        /// </summary>
        private IEnumerable<BookingDescription> SynthesizeBookings()
        {
            var availableResources = _context.GetResources();

            var bookings = new List<BookingDescription>();
            foreach (var participant in Snapshot.GetExchangeResourceParticipants())
            {
                var resource = availableResources.SingleOrDefault(x => x.IsExchangeResource && (x.ExchangeEmailAddress.Equals(participant.SmtpAddress, StringComparison.OrdinalIgnoreCase) || x.ExchangeDistinguishedName.Equals(participant.ExchangeAddress, StringComparison.OrdinalIgnoreCase)));
                if (resource != null)
                {
                    bookings.Add(new BookingDescription
                    {
                        Name = resource.Name,
                        BookingPeriod = Snapshot.AppointmentPeriod.ToTimeString(),
                        Quantity = 1,
                        Resource = resource,
                    });
                }
            }

            return bookings;
        }
    }
}
