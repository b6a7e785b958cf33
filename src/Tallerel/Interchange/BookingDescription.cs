/*
 * Serializable data record for one booking: its id, name, quantity, period as text and the booked
 * resource.
 */
using System;

namespace Tallerel.Interchange
{
	[Serializable]
	public class BookingDescription
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int Quantity { get; set; }

		public string BookingPeriod { get; set; }

		public ResourceDescription Resource { get; set; }
	}
}
