using System;
using System.Collections.Generic;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
	[Serializable]
	public class MeetingDescription
	{
		public string Subject { get; set; }
		public bool IsPrivate { get; set; }
		public string Location { get; set; }

		/// <summary>
		/// This is a unique ID used to identify meetings in QuabeLio and Exchange
		/// </summary>
		public string OutlookEntryId { get; set; }

		/// <summary>
		/// Period plus its zone, so the server can place the meeting in the right time zone.
		/// </summary>
		public DateTimeRangeWithZone MeetingPeriod { get; set; }
		/// <summary>
		/// May be empty for a meeting that has no bookings yet.
		/// </summary>
		public List<BookingDescription> BookingInfo { get; set; }

		/// <summary>
		/// Describes the participants of a meeting on the client side.
		/// </summary>
		public List<ParticipantDescriptor> OutlookParticipants { get; set; }
	}
}
