/*
 * Provides a quick-booking renderer whose render methods do nothing and whose event is never
 * raised here; the empty delegate keeps ResourceSelected non-null for subscribers.
 */
using System.Collections.Generic;

using Tallerel.Interchange;
using QuabeLio.Descriptors;

namespace QuabeLio.Booking
{
	public class NullQuickBookingRenderer : IQuickBookingRenderer
	{
		#region IQuickBookingRenderer Members

		public void RenderRooms(
			IList<ResourceDescription> resourceDescriptions,
			IOutlookPopupMenu menuBookRooms)
		{

		}

		public void RenderOther(
		IList<ResourceDescription> resourceDescriptions,
		IOutlookPopupMenu menuBookOther)
		{

		}

		public event System.EventHandler<QuickBookingEventArgs> ResourceSelected = delegate { };

		#endregion
	}
}
