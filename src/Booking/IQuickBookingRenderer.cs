/*
 * Renders room and other resources into popup menus, and raises ResourceSelected with
 * quick-booking event data.
 */
using System;
using System.Collections.Generic;
using Tallerel.Interchange;

namespace QuabeLio.Booking
{
    public interface IQuickBookingRenderer
    {
        event EventHandler<QuickBookingEventArgs> ResourceSelected;

        void RenderRooms(IList<ResourceDescription> resourceDescriptions, IOutlookPopupMenu menuBookRooms);
        void RenderOther(IList<ResourceDescription> resourceDescriptions, IOutlookPopupMenu menuBookOther);
    }
}
