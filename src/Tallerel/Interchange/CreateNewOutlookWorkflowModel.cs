using System;
using QuabeLio.Descriptors;

namespace Tallerel.Interchange
{
	/// <summary>
	/// Represents a proposals for a workflow. The server may still refuse some of
	/// the proposals and render them unusuable for the workflow (thus overriding the proposals).
	/// For example, if a room cannot be booked for some reason, it will not be booked even if the client proposes
	/// so in this model.
	/// </summary>
	[Serializable]
	public class CreateNewOutlookWorkflowModel
	{
		/// <summary>
		/// A proposal only: the server may still refuse any booking asked for here.
		/// </summary>
		public AppointmentDescriptor Appointment { get; set; }
		public int OwnerId { get; set; }
		public int ContactId { get; set; }
		/// <summary>
		/// Rooms travel as one string, and the server decides which of them are really bookable.
		/// </summary>
		public string BookedRooms { get; set; }
		public string LocationId { get; set; }
		public string TimeZoneId { get; set; }
	}
}
